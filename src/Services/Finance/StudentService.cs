/*
 * Supplies class, stream and student lookups for finance screens. Class and stream names come from
 * fixed lists in code, while a student search goes to the students API and is mapped into fee
 * DTOs.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services.Finance;

namespace ObvoTix.Services.Finance
{
    public class StudentService : IStudentService
    {
        private readonly StudentsBasicApiClient _apiClient;

        public StudentService()
        {
            _apiClient = StudentsBasicApiClient.CreateDefault();
        }

        /// <summary>
        /// Returns a new list of the same four stream names on each call.
        /// </summary>
        public async Task<List<string>> GetStreamsForClassAsync(string className, string schoolLevel)
        {
            var streams = new List<string>();
            try
            {
                streams.AddRange(new[] { "East", "West", "North", "South" });
            }
            catch
            {
                streams.AddRange(new[] { "East", "West", "North", "South" });
            }
            return streams;
        }

        /// <summary>
        /// Matches the level case-insensitively, and a null level is read as empty. For example,
        /// "Primary" yields Primary 1–6, while "college" or null falls to the default of Form 1–3.
        /// </summary>
        public async Task<List<string>> GetClassesBySchoolLevelAsync(string schoolLevel)
        {
            var classes = new List<string>();
            switch ((schoolLevel ?? string.Empty).ToLower())
            {
                case "nursery":
                    classes.AddRange(new[] { "Baby Class", "Middle Class", "Top Class" });
                    break;
                case "primary":
                    classes.AddRange(new[] { "Primary 1", "Primary 2", "Primary 3", "Primary 4", "Primary 5", "Primary 6" });
                    break;
                case "secondary":
                    classes.AddRange(new[] { "Form 1", "Form 2", "Form 3", "Form 4", "Form 5", "Form 6" });
                    break;
                default:
                    classes.AddRange(new[] { "Form 1", "Form 2", "Form 3" });
                    break;
            }
            return await Task.FromResult(classes);
        }

        /// <summary>
        /// Only year, term and search text carry values. The class argument is an empty string and
        /// the three arguments after it are null.
        /// </summary>
        public async Task<List<StudentFeeDTO>> SearchStudentsAsync(string searchText, string year, string term)
        {
            // Reuse existing student loading service
            var students = await _apiClient.LoadStudentsYearTermClassAsync(
                year, term, "", null, null, null, searchText);

            // Null strings from the API become empty strings, and the API's Class value fills both
            // ClassName and Class on the result.
            return students.Select(s => new StudentFeeDTO
            {
                StudentTermId = s.StudentTermId,
                StudentNumber = s.StudentNumber ?? string.Empty,
                FirstName = s.FirstName ?? string.Empty,
                LastName = s.LastName ?? string.Empty,
                OtherName = s.OtherName ?? string.Empty,
                ClassName = s.Class ?? string.Empty,
                Class = s.Class ?? string.Empty,
                Stream = s.Stream ?? string.Empty,
                Category = s.Category ?? string.Empty
            }).ToList();
        }

        public async Task<StudentFeeDTO?> GetStudentDetailsAsync(string studentNumber)
        {
            return null;
        }

        public async Task<bool> UpdateStudentCategoryAsync(int studentTermId, string category)
        {
            return await Task.FromResult(true);
        }
    }
}
