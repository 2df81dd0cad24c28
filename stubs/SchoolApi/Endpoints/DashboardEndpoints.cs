using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class DashboardEndpoints
{
    public static void MapDashboardEndpoints(this WebApplication app)
    {
    }
}
