namespace JaltaTec.Utilities
{
    /// <summary>
    /// An immutable pair, such as a remote item and its cached copy.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; }
        public T2 Item2 { get; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }

    /// <summary>
    /// Builds pairs with the types inferred from the arguments.
    /// </summary>
    public static class Tuple
    {
        public static Tuple<T1, T2> New<T1, T2>(T1 item1, T2 item2)
        {
            return new Tuple<T1, T2>(item1, item2);
        }
    }
}
