namespace RallaDex.Cls
{
    public class MyEnum
    {
        /// <summary>
        /// Lingue dei messaggi: il valore è quello salvato nell'impostazione Lingua.
        /// </summary>
        public enum EnumLingua
        {
            Italiano = 0,
            Inglese = 1
        }
    }
}
