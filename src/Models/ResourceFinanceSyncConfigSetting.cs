/*
 * Data contract for resource-to-finance sync settings, plus a default JSON string whose keys match
 * its DataMember names.
 */
using System.Runtime.Serialization;

namespace Veltebex.AddIn.Models
{
    [DataContractAttribute]
    public class ResourceFinanceSyncConfigSetting
    {
        [DataMember(Name = "allowResourceToFinanceSync")]
        public bool AllowResourceToFinanceSync;

        [DataMember(Name = "calculationMode")]
        public string CalculationMode;

        [DataMember(Name = "defaultCostCategory")]
        public string DefaultCostCategory;

        [DataMember(Name = "rateType")]
        public string RateType;

        public ResourceFinanceSyncConfigSetting()
        {
        }
    }
    public class ResourceFinanceSyncConfigSettingDefault
    {
        /// <summary>
        /// Sync allowed, calculation mode "Proposed Only", rate type "Cost" and a fixed cost
        /// category id. The newlines and indentation in the string are whitespace that JSON parsing
        /// ignores.
        /// </summary>
        public const string Default = "{\n  \"allowResourceToFinanceSync\": true,\n  \"calculationMode\": \"Proposed Only\",\n  \"defaultCostCategory\": \"2e76784f-de6c-eb11-a812-002248146a25\",\n  \"rateType\": \"Cost\" \n}";
    }
}
