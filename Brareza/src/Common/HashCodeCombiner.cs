namespace Brareza.Common
{
    /// <summary>
    /// Combines hash codes of an object's parts into one, with the parts' order counting.
    /// </summary>
    public static class HashCodeCombiner
    {
        public static int Combine(this int first, int second, params int[] others)
        {
            unchecked
            {
                int hash = Mix(Mix(17, first), second);
                if (others != null)
                {
                    foreach (int other in others)
                    {
                        hash = Mix(hash, other);
                    }
                }
                return hash;
            }
        }

        private static int Mix(int hash, int value)
        {
            return unchecked(hash * 31 + value);
        }
    }
}
