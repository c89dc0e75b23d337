namespace Common
{
    public static class DesignByContract
    {
        /// <summary>
        /// Throws a new TException when the condition does not hold.
        /// </summary>
        public static void Requires<TException>(bool condition) where TException : Exception, new()
        {
            if (!condition)
            {
                throw new TException();
            }
        }
    }
}
