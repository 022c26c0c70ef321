/*
 * Which kind of network event a query reads, and so which fields its records carry.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enums
{
    public enum ProviderDataQueryType
    {
        NetworkAssociationVistaOnward,
        NetworkConnectivityStateVistaOnward,
        NetworkConnectionStatusVistaOnward
    }
}
