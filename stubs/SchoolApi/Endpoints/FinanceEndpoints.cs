using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class FinanceEndpoints
{
    public static void MapFinanceEndpoints(this WebApplication app)
    {
    }
}
