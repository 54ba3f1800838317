/*
 * Detects which project resources changed since the last run by fingerprinting each one and
 * storing the fingerprint in its Text29 field. GenerateResourceDelta drops null entries via
 * GetLocalResources, hashes each remaining resource with GenerateHash, and collects those whose
 * stored fingerprint is empty or different. Each resource passed through gets its current
 * fingerprint written to Text29, so a second call on unchanged data returns an empty list.
 */
using Microsoft.Office.Interop.MSProject;
using System.Collections;
using System.Collections.Generic;
using Resource = Microsoft.Office.Interop.MSProject.Resource;

namespace Veltebex.AddIn.Utils
{
    public static class ResourceDelta
    {
        private const string CostRateTable_A = "A";

        public static List<Resource> GenerateResourceDelta(Resources resourceList)
        {
            var resourceDelta = new List<Resource>();
            foreach (Resource resource in GetLocalResources(resourceList))
            {
                var resourceHash = GenerateHash(resource);

                if (resource.Text29 == null || resource.Text29.Length == 0)
                {
                    resource.Text29 = resourceHash;
                    resourceDelta.Add(resource);
                }   
                // When the branch above has just stored the hash, Text29 now equals it and this
                // check fails, so a new resource is added only once.
                if (resource.Text29.Length > 0 && resource.Text29 != resourceHash)
                {
                    resource.Text29 = resourceHash;
                    resourceDelta.Add(resource);
                }
            }
            return resourceDelta;
        }

        public static List<Resource> GetLocalResources(IEnumerable resources)
        {
            var localResources = new List<Resource>();

            foreach (Resource resource in resources)
            {
                // Null entries are dropped so the hashing loop never reads fields from them.
                if (resource != null)
                {
                    localResources.Add(resource);
                }
            }
            return localResources;
        }
        
        public static string GenerateHash(Resource resource)
        {
            // Each field is folded into a running value by multiplying by 397 and XORing in that
            // field's hash code, with a null field counting as 0, so field order affects the
            // result.
            var deltaHashInt = (resource.Name != null ? resource.Name.GetHashCode() : 0);
            deltaHashInt = (deltaHashInt * 397) ^ (resource.EMailAddress != null ? resource.EMailAddress.GetHashCode() : 0);
            deltaHashInt = (deltaHashInt * 397) ^ (resource.Text1 != null ? resource.Text1.GetHashCode() : 0);
            deltaHashInt = (deltaHashInt * 397) ^ (resource.Text2 != null ? resource.Text2.GetHashCode() : 0);
            deltaHashInt = (deltaHashInt * 397) ^ (resource.Cost1 != null ? resource.Cost1.GetHashCode() : 0);
            deltaHashInt = (deltaHashInt * 397) ^ (resource.Cost2 != null ? resource.Cost2.GetHashCode() : 0);
            if (resource.CostRateTables != null && resource.CostRateTables.Count > 0)
            {
                // Only the pay rates of cost rate table A feed the hash, in the order the
                // collection returns them.
                foreach (PayRate rate in resource.CostRateTables[CostRateTable_A].PayRates)
                {
                    deltaHashInt = (deltaHashInt * 397) ^ (rate.StandardRate != null ? rate.StandardRate.GetHashCode() : 0);
                    deltaHashInt = (deltaHashInt * 397) ^ (rate.EffectiveDate != null ? rate.EffectiveDate.GetHashCode() : 0);
                }
            }
            
            return deltaHashInt.ToString();
        }
    }
}
