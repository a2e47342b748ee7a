using UnityEngine;

namespace LanlaLin
{
    // The egg the Fleeb chemistry set makes. Its stage (the number of fluids used, 1 to 3) picks which
    // egg model shows, and it takes the blended colour of those fluids.
    public class FleebEggController : MonoBehaviour
    {
        // One model per stage: stageModels[0] is stage 1.
        [SerializeField]
        private GameObject[] stageModels;
        [SerializeField]
        private Renderer[] renderers;

        public void SetEggState(int state)
        {
            for (int i = 0; i < stageModels.Length; i++)
            {
                stageModels[i].SetActive(i == state - 1);
            }
        }

        public void SetColor(Color color)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.color = color;
            }
        }
    }
}
