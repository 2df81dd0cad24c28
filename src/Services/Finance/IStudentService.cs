/*
 * Declares the finance student lookups: classes by school level, streams of a class, a text search
 * within a year and term, nullable details by student number, and updating the category on a
 * student-term record.
 */
using ObvoTix.DTOs.Finance;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvoTix.Services.Finance
{
    /// <summary>
    /// Student lookups for the finance screens.
    /// </summary>
    public interface IStudentService
    {
        Task<List<string>> GetStreamsForClassAsync(string className, string schoolLevel);
        Task<List<string>> GetClassesBySchoolLevelAsync(string schoolLevel);
        Task<List<StudentFeeDTO>> SearchStudentsAsync(string searchText, string year, string term);
        Task<StudentFeeDTO?> GetStudentDetailsAsync(string studentNumber);
        Task<bool> UpdateStudentCategoryAsync(int studentTermId, string category);
    }
}
