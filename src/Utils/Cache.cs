/*
 * Memoizes attribute metadata per entity and attribute name in a single process-wide instance, so
 * repeated lookups skip the RetrieveAttribute request.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using System.Collections.Concurrent;
using Veltebex.AddIn.Wrappers;

namespace Veltebex.AddIn.Utils
{
    /// <summary>
    /// Keeps the attribute metadata that has been asked for, so that each attribute is retrieved from Dataverse once.
    /// </summary>
    public class Cache
    {
        private static readonly Cache instance = new Cache();
        private readonly ConcurrentDictionary<string, RetrieveAttributeResponseWrapper> attributes = new ConcurrentDictionary<string, RetrieveAttributeResponseWrapper>();

        /// <summary>
        /// Private, so Instance is the only cache that exists.
        /// </summary>
        private Cache()
        {
        }

        public static Cache Instance => instance;

        public RetrieveAttributeResponseWrapper GetAttribute(IOrganizationService service, string entityLogicalName, string attributeLogicalName)
        {
            // The key has the form "entity.attribute" and contains no environment, so metadata
            // fetched through one service is returned for any later service. Entries never expire.
            return attributes.GetOrAdd(entityLogicalName + "." + attributeLogicalName, key =>
            {
                var response = (RetrieveAttributeResponse)service.Execute(new RetrieveAttributeRequest
                {
                    EntityLogicalName = entityLogicalName,
                    LogicalName = attributeLogicalName
                });
                return new RetrieveAttributeResponseWrapper { AttributeMetadata = new AttributeMetadataWrapper(response.AttributeMetadata) };
            });
        }
    }
}
