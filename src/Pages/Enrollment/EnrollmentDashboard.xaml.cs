/*
 * Fills an enrollment dashboard window with figures and charts from one dashboard API call, then
 * fills a four-slot photo wall from the student list and photo files on local disk. The load runs
 * when the window is loaded and each time Refresh is clicked. It shows a loading overlay, sets the
 * stat cards and the trend, gender and class charts from the three parts of the API result, and
 * then builds the photo wall. Photo file paths are built from each student's class, stream and
 * normalized name parts. The remaining handlers open other windows or show info messages.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Win32;
using ObvoTix.DTOs;
using ObvoTix.Pages.Assessment;
using ObvoTix.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObvoTix.Pages.Enrollment
{
    public partial class EnrollmentDashboard : Window
    {
        /// <summary>
        /// Gives the stat and chart data in a single call, read as a three-part tuple in
        /// LoadDashboardDataAsync.
        /// </summary>
        private readonly DashboardApiClient _apiClient;
        /// <summary>
        /// Used only by the photo wall, which works through the full student list.
        /// </summary>
        private readonly StudentsApiClient _studentsApiClient;
        /// <summary>
        /// Root folder under which ResolvePhotoPath looks for class and stream subfolders holding
        /// student photos.
        /// </summary>
        private const string PhotoBasePath = @"D:\SCHOOLEASY_PHOTOS";
        private readonly SKColor _primaryColor = SKColor.Parse("#FF667EEA");
        private readonly SKColor _secondaryColor = SKColor.Parse("#FF27AE60");
        private readonly SKColor _tertiaryColor = SKColor.Parse("#FFF39C12");
        private readonly SKColor _quaternaryColor = SKColor.Parse("#FF3498DB");
        private readonly SKColor _maleColor = SKColor.Parse("#FF3498DB");
        private readonly SKColor _femaleColor = SKColor.Parse("#FFEA8685");

        public EnrollmentDashboard()
        {
            InitializeComponent();
            _apiClient = DashboardApiClient.CreateDefault();
            _studentsApiClient = StudentsApiClient.CreateDefault();
            Loaded += EnrollmentDashboard_Loaded;

            // Sets the footer clock at once, because the timer's first tick comes a full minute
            // after it starts.
            UpdateFooterTime();
            // The timer is only a local, but once started it keeps ticking on this window's
            // dispatcher. The footer shows minutes only, so a 60-second interval is enough.
            System.Windows.Threading.DispatcherTimer timeTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(60)
            };
            timeTimer.Tick += (s, e) => UpdateFooterTime();
            timeTimer.Start();
        }

        private void UpdateFooterTime()
        {
            txtCurrentTime.Text = DateTime.Now.ToString("dddd, MMMM dd, yyyy HH:mm");
        }

        private async void EnrollmentDashboard_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadDashboardDataAsync();
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadDashboardDataAsync();
        }

        /// <summary>
        /// Shared by the Loaded and Refresh handlers. Any exception from the API call or from a
        /// chart update is shown in a single error box. The finally block hides the overlay on
        /// success and on failure alike.
        /// </summary>
        private async Task LoadDashboardDataAsync()
        {
            try
            {
                LoadingOverlay.Visibility = Visibility.Visible;
                var result = await _apiClient.GetAllDashboardDataAsync();

                var stats = result.Item1;
                var yearlyData = result.Item2;
                var classData = result.Item3;

                UpdateStatCards(stats);
                UpdateEnrollmentTrendChart(yearlyData);
                UpdateGenderPieChart(stats);
                UpdateStudentsByClassChart(classData);
                // Photo wall errors are caught inside LoadPhotoWallAsync, so they reset the slots
                // instead of reaching the error box below.
                await LoadPhotoWallAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading dashboard data: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateStatCards(EnrollmentDashboardStats stats)
        {
            txtTotalStudents.Text = stats.TotalStudents.ToString("N0");
            txtActiveStudents.Text = stats.ActiveStudents.ToString("N0");
            txtInactiveStudents.Text = stats.InactiveStudents.ToString("N0");
            txtAdmissionsToday.Text = stats.AdmissionsToday.ToString("N0");
            txtAdmissionsThisMonth.Text = stats.AdmissionsThisMonth.ToString("N0");
        }

        private void UpdateGenderPieChart(EnrollmentDashboardStats stats)
        {
            // Counts of zero or less are treated as zero, so the pie shows only real enrollment
            // data.
            var maleCount = stats.MaleStudents > 0 ? stats.MaleStudents : 0;
            var femaleCount = stats.FemaleStudents > 0 ? stats.FemaleStudents : 0;

            // Clearing the series when both counts are zero empties the chart, so no slices from
            // an earlier load are left behind.
            if (maleCount == 0 && femaleCount == 0)
            {
                GenderPieChart.Series = new List<ISeries>();
                return;
            }

            var series = new List<ISeries>();

            // Each gender gets its own series only when its count is positive. For example, male 0
            // and female 12 gives a single full slice labelled "Female (12)".
            if (maleCount > 0)
            {
                series.Add(new PieSeries<int>
                {
                    Values = new[] { maleCount },
                    Name = $"Male ({maleCount})",
                    Fill = new SolidColorPaint(_maleColor),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White),
                    DataLabelsSize = 12,
                    DataLabelsPosition = PolarLabelsPosition.Middle,
                    DataLabelsFormatter = point => $"{point.Coordinate.PrimaryValue}"
                });
            }

            if (femaleCount > 0)
            {
                series.Add(new PieSeries<int>
                {
                    Values = new[] { femaleCount },
                    Name = $"Female ({femaleCount})",
                    Fill = new SolidColorPaint(_femaleColor),
                    DataLabelsPaint = new SolidColorPaint(SKColors.White),
                    DataLabelsSize = 12,
                    DataLabelsPosition = PolarLabelsPosition.Middle,
                    DataLabelsFormatter = point => $"{point.Coordinate.PrimaryValue}"
                });
            }

            GenderPieChart.Series = series;
        }

        private void UpdateEnrollmentTrendChart(List<EnrollmentByYear>? data)
        {
            // One point a year, in year order, so each value sits above its own year label.
            var orderedData = (data ?? new List<EnrollmentByYear>()).OrderBy(x => x.AcademicYear).ToList();

            EnrollmentTrendChart.Series = new ISeries[]
            {
                new LineSeries<int>
                {
                    // Values and axis labels both come from the same ordered list, so index i of
                    // each matches. For example, input years 2023 then 2021 are plotted as 2021
                    // then 2023. Null data gives an empty line and no labels.
                    Values = orderedData.Select(x => x.EnrollmentCount).ToArray(),
                    Name = "Enrollment",
                    Stroke = new SolidColorPaint(_primaryColor, 3),
                    Fill = null,
                    GeometrySize = 10
                }
            };

            EnrollmentTrendChart.XAxes = new[]
            {
                new Axis
                {
                    Labels = orderedData.Select(x => x.AcademicYear.ToString()).ToArray(),
                    LabelsPaint = new SolidColorPaint(SKColor.Parse("#FF7F8C8D")),
                    TextSize = 12
                }
            };

            // Pinning the lower limit at zero keeps the axis from starting above zero when all
            // counts are large.
            EnrollmentTrendChart.YAxes = new[]
            {
                new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColor.Parse("#FF7F8C8D")),
                    TextSize = 12,
                    MinLimit = 0
                }
            };
        }

        private void UpdateStudentsByClassChart(List<StudentsByClass> data)
        {
            if (data == null || data.Count == 0)
            {
                data = new List<StudentsByClass>
                {
                    new StudentsByClass { ClassName = "Senior 1", StudentCount = 180 },
                    new StudentsByClass { ClassName = "Senior 2", StudentCount = 165 },
                    new StudentsByClass { ClassName = "Senior 3", StudentCount = 150 },
                    new StudentsByClass { ClassName = "Senior 4", StudentCount = 145 },
                    new StudentsByClass { ClassName = "Senior 5", StudentCount = 120 },
                    new StudentsByClass { ClassName = "Senior 6", StudentCount = 95 }
                };
            }

            // Sorting uses the default string comparer, so names are ordered as text, not by
            // number. "Senior 10" would come before "Senior 2". Values and labels are taken from
            // this one list so that columns and labels stay paired.
            var orderedData = data.OrderBy(x => x.ClassName).ToList();

            StudentsByClassChart.Series = new ISeries[]
            {
                new ColumnSeries<int>
                {
                    Values = orderedData.Select(x => x.StudentCount).ToArray(),
                    Name = "Students",
                    Fill = new SolidColorPaint(_primaryColor),
                    MaxBarWidth = 50,
                    Padding = 8
                }
            };

            StudentsByClassChart.XAxes = new[]
            {
                new Axis
                {
                    Labels = orderedData.Select(x => x.ClassName).ToArray(),
                    LabelsPaint = new SolidColorPaint(SKColor.Parse("#FF7F8C8D")),
                    TextSize = 12,
                    LabelsRotation = 0
                }
            };

            StudentsByClassChart.YAxes = new[]
            {
                new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColor.Parse("#FF7F8C8D")),
                    TextSize = 12,
                    MinLimit = 0
                }
            };
        }

        private async Task LoadPhotoWallAsync()
        {
            // The four named controls are grouped so that slot i's image, name and meta text are
            // always bound together.
            var slots = new[]
            {
                (Image: imgPhoto1, Name: txtPhotoName1, Meta: txtPhotoMeta1),
                (Image: imgPhoto2, Name: txtPhotoName2, Meta: txtPhotoMeta2),
                (Image: imgPhoto3, Name: txtPhotoName3, Meta: txtPhotoMeta3),
                (Image: imgPhoto4, Name: txtPhotoName4, Meta: txtPhotoMeta4)
            };

            try
            {
                var students = await _studentsApiClient.LoadMasterStudentsAsync();
                // The query is lazy and Take stops it early, so ResolvePhotoPath hits the disk
                // only until four students with a photo file are found. Students keep the order
                // LoadMasterStudentsAsync returns them in.
                var displayCandidates = students
                    .Select(s => new { Student = s, PhotoPath = ResolvePhotoPath(s) })
                    .Where(x => !string.IsNullOrWhiteSpace(x.PhotoPath))
                    .Take(slots.Length)
                    .ToList();

                for (var index = 0; index < slots.Length; index++)
                {
                    // Slots beyond the number of candidates found are reset to the "No Photo"
                    // state, so photos from an earlier load do not stay on screen.
                    if (index < displayCandidates.Count)
                    {
                        BindPhotoSlot(
                            slots[index].Image,
                            slots[index].Name,
                            slots[index].Meta,
                            displayCandidates[index].Student,
                            displayCandidates[index].PhotoPath);
                    }
                    else
                    {
                        BindPhotoSlot(slots[index].Image, slots[index].Name, slots[index].Meta, null, null);
                    }
                }
            }
            catch
            {
                // A failure anywhere in loading students or resolving paths sets all four slots to
                // the empty state instead of leaving some half-filled.
                for (var index = 0; index < slots.Length; index++)
                {
                    BindPhotoSlot(slots[index].Image, slots[index].Name, slots[index].Meta, null, null);
                }
            }
        }

        private void BindPhotoSlot(
            System.Windows.Controls.Image image,
            TextBlock name,
            TextBlock meta,
            StudentMasterClientDTOs student,
            string photoPath)
        {
            // Both an empty slot and a photo path whose file has gone missing fall back to this
            // bundled image. If that file is also absent, LoadBitmap returns null and the image
            // shows nothing.
            var defaultGenderImage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", "defaultMale.png");
            var finalPath = !string.IsNullOrWhiteSpace(photoPath) && File.Exists(photoPath)
                ? photoPath
                : defaultGenderImage;

            image.Source = LoadBitmap(finalPath);

            if (student == null)
            {
                name.Text = "No Photo";
                meta.Text = "Waiting for upload";
                return;
            }

            // Name parts are joined as last, first, other with blanks skipped. For example, last
            // "Doe", first "Ann" and a null other name give "Doe Ann".
            var fullName = string.Join(" ", new[] { student.LastName, student.FirstName, student.OtherName }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
            var classText = student.DefaultClass ?? "Class N/A";
            var streamText = student.DefaultStream ?? "Stream N/A";

            // When every name part is blank, the student number is shown, and "Unnamed Student" if
            // that is null too.
            name.Text = !string.IsNullOrWhiteSpace(fullName) ? fullName : student.StudentNumber ?? "Unnamed Student";
            meta.Text = $"{classText} / {streamText}";
        }

        /// <summary>
        /// Returns null for a blank path, a missing file or an image that fails to decode, so
        /// callers simply get an empty image.
        /// </summary>
        private static BitmapImage LoadBitmap(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return null;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open after
                // loading. Freeze makes the bitmap read-only and usable from other threads.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        private static string ResolvePhotoPath(StudentMasterClientDTOs student)
        {
            // Folder names are trimmed and upper-cased. A null class maps to "GENERAL". A blank
            // stream drops the stream level, giving root\CLASS instead of root\CLASS\STREAM.
            var classFolder = (student.DefaultClass ?? "GENERAL").Trim().ToUpperInvariant();
            var streamFolder = (student.DefaultStream ?? string.Empty).Trim().ToUpperInvariant();
            var baseDir = string.IsNullOrWhiteSpace(streamFolder)
                ? Path.Combine(PhotoBasePath, classFolder)
                : Path.Combine(PhotoBasePath, classFolder, streamFolder);

            // A missing folder ends the search early, before any file checks are made.
            if (!Directory.Exists(baseDir))
            {
                return null;
            }

            // Extensions are tried in a fixed order: png, then jpg, then jpeg. The first file
            // found wins. For class " s1 " and stream "east", the first path tried is
            // root\S1\EAST\LAST+FIRST+OTHER.png.
            var stem = BuildPhotoFileStem(student);
            var pngPath = Path.Combine(baseDir, $"{stem}.png");
            if (File.Exists(pngPath))
            {
                return pngPath;
            }

            var jpgPath = Path.Combine(baseDir, $"{stem}.jpg");
            if (File.Exists(jpgPath))
            {
                return jpgPath;
            }

            var jpegPath = Path.Combine(baseDir, $"{stem}.jpeg");
            return File.Exists(jpegPath) ? jpegPath : null;
        }

        /// <summary>
        /// Parts are joined with "+". A blank last or first name leaves an empty part, while a
        /// blank other name becomes the text "NULL". For example, last "de la Cruz", first "Jo" and
        /// no other name give "DELACRUZ+JO+NULL".
        /// </summary>
        private static string BuildPhotoFileStem(StudentMasterClientDTOs student)
        {
            var lastName = NormalizeFilenamePart(student.LastName, string.Empty);
            var firstName = NormalizeFilenamePart(student.FirstName, string.Empty);
            var otherName = NormalizeFilenamePart(student.OtherName, "NULL");
            return $"{lastName}+{firstName}+{otherName}";
        }

        /// <summary>
        /// Opens the assessment home and makes it the application's main window before closing this
        /// one. Under WPF's OnMainWindowClose shutdown mode, closing the current main window would
        /// otherwise end the application.
        /// </summary>
        private void AcademicsButton_Click(object sender, RoutedEventArgs e)
        {
            var home = new AssessmentHome();
            home.Show();
            Application.Current.MainWindow = home;
            Close();
        }

        private void FinanceButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Finance module opening soon!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Administration module opening soon!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ITButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("IT module opening soon!", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Opened modally with this window as owner. The photo wall is not reloaded when the dialog
        /// closes; Refresh reloads it.
        /// </summary>
        private void OpenPhotoManagerButton_Click(object sender, RoutedEventArgs e)
        {
            new StudentPhotosPage { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Shared normalization for photo file name parts. Blank or null input returns the fallback
        /// as given. Otherwise the value is trimmed, upper-cased with invariant culture and has
        /// spaces removed. Only the space character is removed, so other whitespace inside a name
        /// stays.
        /// </summary>
        internal static string NormalizeFilenamePart(string? value, string fallback = "")
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return fallback;
            }

            return value.Trim().ToUpperInvariant().Replace(" ", string.Empty);
        }
    }
}
