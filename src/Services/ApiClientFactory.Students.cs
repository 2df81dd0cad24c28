namespace ObvoTix.Services
{
    /// <summary>
    /// The student clients (term, master, basic); no endpoint means the current one.
    /// </summary>
    public static partial class ApiClientFactory
    {
        public static StudentsApiClient CreateClient(ApiEndpoint? endpoint = null) => new StudentsApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static StudentsMasterApiClient CreateMasterClient(ApiEndpoint? endpoint = null) => new StudentsMasterApiClient(GetClient(endpoint ?? CurrentEndpoint));

        public static StudentsBasicApiClient CreateBasicClient(ApiEndpoint? endpoint = null) => new StudentsBasicApiClient(GetClient(endpoint ?? CurrentEndpoint));
    }
}
