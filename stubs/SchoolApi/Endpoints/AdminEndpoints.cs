using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class AdminEndpoints
{
    public static void MapAdminEndpoints(this WebApplication app)
    {
    }
}
