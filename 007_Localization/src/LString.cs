/*
 * Pairs a Guid with its source text; every read of Translated goes through Translator, so it
 * reflects whichever translation table is current and records the source text the first time.
 */
namespace Localization
{

    public class LString
    {
        private System.Guid id;
        private string original;

        /// <summary>
        /// The Guid constructor parses the string and throws on malformed input.
        /// </summary>
        public LString(string guidString, string translateString)
            : this(new System.Guid(guidString), translateString) { }

        public LString(System.Guid id, string original)
        {
            this.id = id;
            this.original = original;
        }

        static LString empty = new LString( System.Guid.Empty, "" );

        public System.Guid TID	{                get {   return id;  }        }
        public string Original             {            get {	return original; }        }
        public string Translated             {            get{  return Translator.TranslateForward( this ); }        }
        public static LString Empty				{			get{ return empty;}		}  


    }
}
