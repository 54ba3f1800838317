/*
 * Mirrors part of ServiceClient. Execute, RetrieveMultiple, Create, Update and Delete each come as
 * a synchronous call, an async call, and an async call with a CancellationToken. It also exposes
 * the connected organisation URI, a recommended degree of parallelism and the OrganizationDetail.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    /// <summary>
    /// Service abstraction that wraps the ServiceClient for dependency injection.
    /// </summary>
    public interface IServiceClientWrapper
    {
        // Properties
        Uri ConnectedOrgUriActual { get; }
        /// <summary>
        /// An int that callers can use to limit how many requests they run at once.
        /// </summary>
        int RecommendedDegreesOfParallelism { get; }
        Microsoft.Xrm.Sdk.Discovery.OrganizationDetail OrganizationDetail { get; }

        // Execute methods
        OrganizationResponse Execute(OrganizationRequest request);
        /// <summary>
        /// The plain async overload takes no token; the next one adds a CancellationToken.
        /// </summary>
        Task<OrganizationResponse> ExecuteAsync(OrganizationRequest request);
        Task<OrganizationResponse> ExecuteAsync(OrganizationRequest request, CancellationToken cancellationToken);

        // RetrieveMultiple methods
        EntityCollection RetrieveMultiple(QueryBase query);
        Task<EntityCollection> RetrieveMultipleAsync(QueryBase query);
        Task<EntityCollection> RetrieveMultipleAsync(QueryBase query, CancellationToken cancellationToken);

        // Create methods
        Guid Create(Entity entity);
        Task<Guid> CreateAsync(Entity entity);
        Task<Guid> CreateAsync(Entity entity, CancellationToken cancellationToken);

        // Update methods
        void Update(Entity entity);
        Task UpdateAsync(Entity entity);
        Task UpdateAsync(Entity entity, CancellationToken cancellationToken);

        // Delete methods
        void Delete(string entityName, Guid id);
        /// <summary>
        /// Delete takes the logical entity name and id instead of an Entity.
        /// </summary>
        Task DeleteAsync(string entityName, Guid id);
        Task DeleteAsync(string entityName, Guid id, CancellationToken cancellationToken);

    }
}
