/*
 * Forwards one cause occurrence to every cause status controller in a shared list, either
 * completing each one or letting each test an amount.
 */
using System.Collections.Generic;

namespace LanlaLin.Brain
{
    public class BrainCauseListObject
    {
        private List<BrainCauseStatusController> causeList;

        public List<BrainCauseStatusController> CauseList { get { return causeList; } set { causeList = value; } }

        public void CauseOccurred()
        {
            // With more than one entry the loop walks an array snapshot, so changes made to
            // causeList during Complete do not disturb the iteration. A one-entry list is
            // completed directly, and the list must not be empty.
            if (causeList.Count > 1)
            {
                BrainCauseStatusController[] copyOfList = causeList.ToArray();
                for (int i = 0; i < copyOfList.Length; i++)
                    copyOfList[i].Complete();
            }
            else
            {
                causeList[0].Complete();
            }
                
        }

        public void CauseOccurredWithAmount(float amt)
        {
            if (causeList.Count > 1)
            {
                BrainCauseStatusController[] copyOfList = causeList.ToArray();
                for (int i = 0; i < copyOfList.Length; i++)
                    copyOfList[i].CheckAmount(amt);
            }
            else
            {
                causeList[0].CheckAmount(amt);
            }
                
        }
    }
}
