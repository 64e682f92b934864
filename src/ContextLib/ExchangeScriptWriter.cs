namespace ContextLib
{
    using CarExchangeStorageLib;

    /// <summary>
    /// Adds the scripted exchanges that make up the table-registry handlers' sequences.
    /// </summary>
    class ExchangeScriptWriter
    {
        public const string ScriptEvent = "OnExecute";

        /// <summary>
        /// Adds one exchange that runs script; an empty script adds nothing and gives false.
        /// </summary>
        public bool WriteScriptedExchange(IExchangeStorage storage, string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                return false;
            }

            IScriptableExchangeData exchange = new CoScriptableExchangeDataClass();
            exchange.SetScriptEventByName(ScriptEvent, script);
            storage.AddItem(exchange);
            return true;
        }
    }
}
