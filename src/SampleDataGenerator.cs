/*
 * Builds fixed, hard-coded dashboard display data: recent activities, new students, ranked
 * performers, per-class stream summaries and headline figures. Each call constructs a fresh
 * collection or object, so a caller can edit its copy without affecting later calls. Nothing is
 * read from a server or computed. Every value, including relative times, join dates and
 * percentages, is a literal, so the sets are not consistent with one another.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace ObvoTix
{
    public static class SampleDataGenerator
    {
        /// <summary>
        /// Six activities listed newest first by their Time wording. Because Time is fixed text
        /// such as "2 hours ago", it does not age as the clock moves.
        /// </summary>
        public static ObservableCollection<RecentActivity> GenerateRecentActivities()
        {
            return new ObservableCollection<RecentActivity>
            {
                new RecentActivity
                {
                    Activity = "Assessment Completed",
                    Details = "Mathematics Test - Grade 10A",
                    Time = "2 hours ago"
                },
                new RecentActivity
                {
                    Activity = "New Student Enrolled",
                    Details = "John Smith joined Grade 9B",
                    Time = "4 hours ago"
                },
                new RecentActivity
                {
                    Activity = "Grades Published",
                    Details = "Science results uploaded for Term 1",
                    Time = "1 day ago"
                },
                new RecentActivity
                {
                    Activity = "Parent-Teacher Meeting",
                    Details = "Scheduled for Grade 11C",
                    Time = "2 days ago"
                },
                new RecentActivity
                {
                    Activity = "Assessment Created",
                    Details = "English Literature test created",
                    Time = "3 days ago"
                },
                new RecentActivity
                {
                    Activity = "Performance Alert",
                    Details = "5 students need additional support",
                    Time = "1 week ago"
                }
            };
        }

        /// <summary>
        /// Five students listed in descending DateJoined order. The dates are display strings, so
        /// sorting on them would be alphabetical, not chronological. Initials come from each Name,
        /// e.g. a two-word name yields the first letters of both words.
        /// </summary>
        public static ObservableCollection<NewStudent> GenerateNewStudents()
        {
            return new ObservableCollection<NewStudent>
            {
                new NewStudent
                {
                    // AvatarUrl values point to an external image service, so the view needs
                    // network access to load them.
                    Name = "Emma Wilson",
                    Class = "Grade 9A",
                    DateJoined = "Dec 28, 2024",
                    AvatarUrl = "https://i.pravatar.cc/80?img=47"
                },
                new NewStudent
                {
                    Name = "Michael Chen",
                    Class = "Grade 10B",
                    DateJoined = "Dec 27, 2024",
                    AvatarUrl = "https://i.pravatar.cc/80?img=12"
                },
                new NewStudent
                {
                    Name = "Sarah Johnson",
                    Class = "Grade 11A",
                    DateJoined = "Dec 26, 2024",
                    AvatarUrl = "https://i.pravatar.cc/80?img=32"
                },
                new NewStudent
                {
                    Name = "David Rodriguez",
                    Class = "Grade 8C",
                    DateJoined = "Dec 25, 2024",
                    AvatarUrl = "https://i.pravatar.cc/80?img=19"
                },
                new NewStudent
                {
                    Name = "Lisa Thompson",
                    Class = "Grade 12B",
                    DateJoined = "Dec 24, 2024",
                    AvatarUrl = "https://i.pravatar.cc/80?img=5"
                }
            };
        }

        /// <summary>
        /// Rank is preset from 1 to 5 in descending Score order and is not derived from Score.
        /// Grade letters are also literals, e.g. 98.5 is "A+" and 95.5 is "A", so editing a score
        /// neither re-ranks nor regrades.
        /// </summary>
        public static ObservableCollection<BestPerformer> GenerateBestPerformers()
        {
            return new ObservableCollection<BestPerformer>
            {
                new BestPerformer { Rank = 1, Name = "Alice Cooper", Class = "12A", Score = 98.5, Grade = "A+" },
                new BestPerformer { Rank = 2, Name = "Robert Brown", Class = "11B", Score = 97.2, Grade = "A+" },
                new BestPerformer { Rank = 3, Name = "Maria Garcia", Class = "10A", Score = 96.8, Grade = "A+" },
                new BestPerformer { Rank = 4, Name = "James Wilson", Class = "12C", Score = 95.5, Grade = "A" },
                new BestPerformer { Rank = 5, Name = "Emily Davis", Class = "11A", Score = 94.9, Grade = "A" }
            };
        }

        /// <summary>
        /// Twenty-one rows across six classes, grouped by class. Stream coverage and order vary:
        /// the third class lacks WEST, the fifth lacks NORTH and the sixth lacks WEST. Class totals
        /// are 62, 59, 29, 50, 32 and 24, which sum to 256.
        /// </summary>
        public static ObservableCollection<ClassStreamSummary> GenerateClassStreamSummary()
        {
            // PassRate values carry a "%" sign, so sorting them as text puts "100%" before
            // "90.3%".
            return new ObservableCollection<ClassStreamSummary>
            {
                new ClassStreamSummary { ClassName = "SENIOR ONE", Stream = "EAST", TotalStudents = 25, AverageScore = 82.5, PassRate = "96.9%", TopPerformer = "Emma Wilson (95%)" },
                new ClassStreamSummary { ClassName = "SENIOR ONE", Stream = "SOUTH", TotalStudents = 18, AverageScore = 79.8, PassRate = "93.3%", TopPerformer = "Michael Chen (94%)" },
                new ClassStreamSummary { ClassName = "SENIOR ONE", Stream = "NORTH", TotalStudents = 12, AverageScore = 85.2, PassRate = "96.4%", TopPerformer = "Sarah Johnson (97%)" },
                new ClassStreamSummary { ClassName = "SENIOR ONE", Stream = "WEST", TotalStudents = 7, AverageScore = 81.7, PassRate = "90.3%", TopPerformer = "David Lee (96%)" },

                new ClassStreamSummary { ClassName = "SENIOR TWO", Stream = "EAST", TotalStudents = 20, AverageScore = 88.3, PassRate = "100%", TopPerformer = "Lisa Anderson (98%)" },
                new ClassStreamSummary { ClassName = "SENIOR TWO", Stream = "SOUTH", TotalStudents = 15, AverageScore = 89.1, PassRate = "96.2%", TopPerformer = "Kevin Brown (99%)" },
                new ClassStreamSummary { ClassName = "SENIOR TWO", Stream = "NORTH", TotalStudents = 14, AverageScore = 87.6, PassRate = "95.8%", TopPerformer = "Rachel Green (97%)" },
                new ClassStreamSummary { ClassName = "SENIOR TWO", Stream = "WEST", TotalStudents = 10, AverageScore = 85.2, PassRate = "94.1%", TopPerformer = "John Smith (96%)" },

                new ClassStreamSummary { ClassName = "SENIOR THREE", Stream = "EAST", TotalStudents = 18, AverageScore = 88.3, PassRate = "100%", TopPerformer = "Lisa Anderson (98%)" },
                new ClassStreamSummary { ClassName = "SENIOR THREE", Stream = "SOUTH", TotalStudents = 8, AverageScore = 89.1, PassRate = "96.2%", TopPerformer = "Kevin Brown (99%)" },
                new ClassStreamSummary { ClassName = "SENIOR THREE", Stream = "NORTH", TotalStudents = 3, AverageScore = 87.6, PassRate = "95.8%", TopPerformer = "Rachel Green (97%)" },

                new ClassStreamSummary { ClassName = "SENIOR FOUR", Stream = "EAST", TotalStudents = 22, AverageScore = 89.1, PassRate = "96.2%", TopPerformer = "Kevin Brown (99%)" },
                new ClassStreamSummary { ClassName = "SENIOR FOUR", Stream = "SOUTH", TotalStudents = 15, AverageScore = 87.6, PassRate = "95.8%", TopPerformer = "Rachel Green (97%)" },
                new ClassStreamSummary { ClassName = "SENIOR FOUR", Stream = "NORTH", TotalStudents = 8, AverageScore = 85.2, PassRate = "94.1%", TopPerformer = "John Smith (96%)" },
                new ClassStreamSummary { ClassName = "SENIOR FOUR", Stream = "WEST", TotalStudents = 5, AverageScore = 83.1, PassRate = "92.5%", TopPerformer = "Jane Doe (95%)" },

                new ClassStreamSummary { ClassName = "SENIOR FIVE", Stream = "EAST", TotalStudents = 16, AverageScore = 86.7, PassRate = "95.0%", TopPerformer = "Adam Example (98%)" },
                new ClassStreamSummary { ClassName = "SENIOR FIVE", Stream = "WEST", TotalStudents = 9, AverageScore = 84.2, PassRate = "93.1%", TopPerformer = "Beth Example (96%)" },
                new ClassStreamSummary { ClassName = "SENIOR FIVE", Stream = "SOUTH", TotalStudents = 7, AverageScore = 82.9, PassRate = "91.4%", TopPerformer = "Carl Example (95%)" },

                new ClassStreamSummary { ClassName = "SENIOR SIX", Stream = "EAST", TotalStudents = 14, AverageScore = 88.9, PassRate = "96.4%", TopPerformer = "Dana Example (99%)" },
                new ClassStreamSummary { ClassName = "SENIOR SIX", Stream = "NORTH", TotalStudents = 6, AverageScore = 87.1, PassRate = "94.2%", TopPerformer = "Evan Example (97%)" },
                new ClassStreamSummary { ClassName = "SENIOR SIX", Stream = "SOUTH", TotalStudents = 4, AverageScore = 85.6, PassRate = "92.0%", TopPerformer = "Faye Example (96%)" }
            };
        }

        /// <summary>
        /// These figures are independent of the other generators, e.g. TotalStudents is 1247 while
        /// the stream rows sum to 256. StudentsChange 12 is repeated by hand in StudentsChangeText,
        /// so changing one does not update the other.
        /// </summary>
        public static DashboardData GenerateDashboardData()
        {
            return new DashboardData
            {
                // NOTE: These are fallback placeholders.
                TotalStudents = 1247,
                TotalClasses = 42,
                AverageScore = 78.5,
                PassRate = 92.3,
                StudentsChange = 12,
                StudentsChangeText = "+12% from last term",
                NewClasses = 3,
                ScoreChange = 2.3,
                PassRateChange = 1.8
            };
        }
    }
}
