using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Logical names of the standard Dataverse transactioncurrency table and its columns. These are
    /// system names defined by the platform, not sensei_ names from this solution's schema.
    /// </summary>
    public class Currency
    {
        /// <summary>
        /// The Entity alias prefix when linking to other entities and no table alias exists.
        /// </summary>
        public const string EntityAlias = "Currency";
        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "transactioncurrency";
        /// <summary>
        /// The Id field namespace
        /// </summary>
        public const string Id = "transactioncurrencyid";
        /// <summary>
        /// The Name field namespace
        /// </summary>
        public const string Name = "currencyname";
        /// <summary>
        /// The Currency Code field namespace
        /// </summary>
        public const string Code = "isocurrencycode";

        /// <summary>
        /// The Symbol field namespace
        /// </summary>
        public const string Symbol = "currencysymbol";

        /// <summary>
        /// The ExchangeRate field namespace
        /// </summary>
        public const string ExchangeRate = "exchangerate";

        /// <summary>
        /// The Precision field namespace
        /// </summary>
        public const string Precision = "currencyprecision";
    }
}
