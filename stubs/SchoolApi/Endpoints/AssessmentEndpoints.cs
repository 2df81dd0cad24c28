using SchoolApi.Data;

namespace SchoolApi.Endpoints;

public static class AssessmentEndpoints
{
    public static void MapAssessmentEndpoints(this WebApplication app)
    {
    }
}
