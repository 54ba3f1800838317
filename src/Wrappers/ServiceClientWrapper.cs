/*
 * Exposes a Dataverse ServiceClient through the IServiceClientWrapper interface, so callers can
 * depend on the interface rather than the client type. Every property and method passes straight
 * to the wrapped client with the same arguments, adding no checks, retries or caching. Results and
 * exceptions therefore come back exactly as the ServiceClient produces them. Both the synchronous
 * and the async calls, with and without a cancellation token, forward in this way.
 */
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Threading;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;

namespace Veltebex.AddIn.Wrappers
{
    public class ServiceClientWrapper : IServiceClientWrapper
    {
        /// <summary>
        /// Set once in the constructor; nothing here checks it for null, so a null client only
        /// fails when the first member is used.
        /// </summary>
        private readonly ServiceClient serviceClient;

        // Properties
        public Uri ConnectedOrgUriActual => serviceClient.ConnectedOrgUriActual;
        /// <summary>
        /// Read from the client on every access, not cached.
        /// </summary>
        public int RecommendedDegreesOfParallelism => serviceClient.RecommendedDegreesOfParallelism;
        public OrganizationDetail OrganizationDetail => serviceClient.OrganizationDetail;

        // Constructor
        public ServiceClientWrapper(ServiceClient serviceClient)
        {
            // The wrapper holds the caller's client without copying it, so the client stays shared
            // with whoever created it.
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Create, Delete, Execute, RetrieveMultiple and Update each have a synchronous form and
        /// async forms with and without a cancellation token.
        /// </summary>
        public Guid Create(Entity entity) => serviceClient.Create(entity);

        public Task<Guid> CreateAsync(Entity entity) => serviceClient.CreateAsync(entity);

        public Task<Guid> CreateAsync(Entity entity, CancellationToken cancellationToken) => serviceClient.CreateAsync(entity, cancellationToken);

        public void Delete(string entityName, Guid id) => serviceClient.Delete(entityName, id);

        public Task DeleteAsync(string entityName, Guid id) => serviceClient.DeleteAsync(entityName, id);

        public Task DeleteAsync(string entityName, Guid id, CancellationToken cancellationToken) => serviceClient.DeleteAsync(entityName, id, cancellationToken);

        /// <summary>
        /// Any OrganizationRequest passes through unchanged, and the response is returned with its
        /// base type.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request) => serviceClient.Execute(request);

        public Task<OrganizationResponse> ExecuteAsync(OrganizationRequest request) => serviceClient.ExecuteAsync(request);

        public Task<OrganizationResponse> ExecuteAsync(OrganizationRequest request, CancellationToken cancellationToken) => serviceClient.ExecuteAsync(request, cancellationToken);

        public EntityCollection RetrieveMultiple(QueryBase query) => serviceClient.RetrieveMultiple(query);

        public Task<EntityCollection> RetrieveMultipleAsync(QueryBase query) => serviceClient.RetrieveMultipleAsync(query);

        public Task<EntityCollection> RetrieveMultipleAsync(QueryBase query, CancellationToken cancellationToken) => serviceClient.RetrieveMultipleAsync(query, cancellationToken);

        public void Update(Entity entity) => serviceClient.Update(entity);

        public Task UpdateAsync(Entity entity) => serviceClient.UpdateAsync(entity);

        public Task UpdateAsync(Entity entity, CancellationToken cancellationToken) => serviceClient.UpdateAsync(entity, cancellationToken);

    }
}
