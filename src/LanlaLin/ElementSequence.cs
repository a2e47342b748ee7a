namespace LanlaLin
{
    // Steps through an array in a shuffled order, a shuffle bag: every element comes once before
    // any repeats, and a new shuffle never starts with the element that ended the last one.
    public class ElementSequence<T>
    {
        private readonly T[] elements;
        private readonly int[] order;
        private int position = -1;

        public ElementSequence(T[] elements)
        {
            this.elements = elements ?? new T[0];
            order = new int[this.elements.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            Shuffle();
        }

        // An empty array gives the default value.
        public T GetNext()
        {
            if (order.Length == 0)
            {
                return default(T);
            }
            position++;
            if (position >= order.Length)
            {
                int last = order[order.Length - 1];
                Shuffle();
                if (order.Length > 1 && order[0] == last)
                {
                    int swap = UnityEngine.Random.Range(1, order.Length);
                    order[0] = order[swap];
                    order[swap] = last;
                }
                position = 0;
            }
            return elements[order[position]];
        }

        // The element the last GetNext returned; the default value before the first.
        public T Current()
        {
            return position < 0 ? default(T) : elements[order[position]];
        }

        private void Shuffle()
        {
            for (int i = order.Length - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                int t = order[i];
                order[i] = order[j];
                order[j] = t;
            }
        }
    }
}
