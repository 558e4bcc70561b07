namespace Pelvonor.Product.Guru.Domain
{
    public class Tag
    {
        string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                UpdateBody();
            }
        }

        string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                UpdateBody();
            }
        }

        public string Body { get; private set; }

        /// <summary>
        /// Runs on every Key or Value set. Both present gives "key:value", one present gives that
        /// part alone, and neither gives empty. For example, " Color " and "Red" give "color:red".
        /// A whitespace-only part counts as present and trims to empty.
        /// </summary>
        private void UpdateBody()
        {
            if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value))
            {
                Body = Key.ToLower().Trim() + ":" + Value.ToLower().Trim();
            }
            else if (string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value))
            {
                Body = Value.ToLower().Trim();
            }
            else if (!string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(Value))
            {
                Body = Key.ToLower().Trim();
            }
            else 
            {
                Body = string.Empty;
            }
        }
    }

}
