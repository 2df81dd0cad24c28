using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class AttendanceEndpoints
{
    public static void MapAttendanceEndpoints(this WebApplication app)
    {
    }
}
