using System.Collections.Generic;

namespace ObvoTix.DTOs.Assessment
{
    /// <summary>
    /// An optional subject the class offers, with whether the student has chosen it
    /// (api/OptionalSubjects/available-subjects).
    /// </summary>
    public class AvailableOptionalSubjectDTO : StudentSubjectSelectionDto
    {
        public string SubjectName { get; set; } = "";
    }

    /// <summary>
    /// Request for api/OptionalSubjects/save-student-subjects: the student's full optional set.
    /// </summary>
    public class StudentOptionalSubjectsRequestDTO
    {
        public int StudentTermId { get; set; }
        public List<string> SubjectCodes { get; set; } = new();
    }

    /// <summary>
    /// Request for api/OptionalSubjects/manage-enrollment.
    /// </summary>
    public class EnrollmentRequestDTO
    {
    }
}
