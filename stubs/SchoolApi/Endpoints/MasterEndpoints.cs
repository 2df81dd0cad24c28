using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class MasterEndpoints
{
    public static void MapMasterEndpoints(this WebApplication app)
    {
    }
}
