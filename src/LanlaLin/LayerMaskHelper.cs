/*
 * Turns layer numbers into bit masks, setting bit n for layer n; EverythingBut inverts that mask.
 */
namespace LanlaLin
{
    // Layer masks from layer numbers.
    public static class LayerMaskHelper
    {
        public static int OnlyIncluding(params int[] layers)
        {
            int mask = 0;
            for (int i = 0; i < layers.Length; i++)
            {
                // Layers 0 and 3 give 9; repeats change nothing.
                mask |= 1 << layers[i];
            }
            return mask;
        }

        public static int EverythingBut(params int[] layers)
        {
            return ~OnlyIncluding(layers);
        }
    }
}
