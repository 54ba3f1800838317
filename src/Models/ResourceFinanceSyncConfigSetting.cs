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
        public const string Default = "{&#xA;  &amp;quot;allowResourceToFinanceSync&amp;quot;: true,&#xA;  &amp;quot;calculationMode&amp;quot;: &amp;quot;Proposed Only&amp;quot;,&#xA;  &amp;quot;defaultCostCategory&amp;quot;: &amp;quot;2e76784f-de6c-eb11-a812-002248146a25&amp;quot;,&#xA;  &amp;quot;rateType&amp;quot;: &amp;quot;Cost&amp;quot; &#xA;}";
    }
}
