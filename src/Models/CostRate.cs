/*
 * Logical names of the sensei_resourcecostrate entity, including its bookable resource, effective
 * date and rate attributes.
 */
namespace Veltebex.AddIn.Models
{
    public class CostRate
    {
        public const string InternalName = "sensei_resourcecostrate";
        public const string Id = "sensei_resourcecostrateid";
        public const string Name = "sensei_name";
        public const string BookableResource = "sensei_bookableresource";
        public const string EffectiveDate = "sensei_effectivedate";
        public const string Rate = "sensei_rate";
    }
}
