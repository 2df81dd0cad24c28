using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class AttendanceAutoEndpoints
{
    public static void MapAttendanceAutoEndpoints(this WebApplication app)
    {
    }
}
