using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class BasicEndpoints
{
    public static void MapBasicEndpoints(this WebApplication app)
    {
    }
}
