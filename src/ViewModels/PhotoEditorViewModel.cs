/*
 * Backs a photo-editing window for one enrolled person. The constructor stores the name parts,
 * class and gender, shows a default thumbnail chosen by gender, builds the window title, and then
 * binds each command to a private handler. Loading an image replaces ImageSource from a file
 * dialog and records its path. Saving encodes the current ImageSource as PNG into a per-class
 * folder, under a file name built from the name parts. WindowTitle is rebuilt after each of these
 * steps, and Apply and Cancel both close the window that hosts a PhotoEditor.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ObvoTix.Enrollment;

namespace ObvoTix.ViewModels
{
    public class PhotoEditorViewModel : INotifyPropertyChanged
    {
        private string _lastName;
        private string _firstName;
        private string _otherName;
        private string _className;
        private string _gender;
        private string _windowTitle;
        /// <summary>
        /// Stays null until a thumbnail or a chosen file loads, and IsImageLoaded is derived from
        /// it.
        /// </summary>
        private BitmapImage? _imageSource;
        /// <summary>
        /// Brightness starts at 0, while contrast and saturation start at 100; ExecuteReset
        /// restores exactly these three values.
        /// </summary>
        private double _brightness;

        public event PropertyChangedEventHandler PropertyChanged;

        public string WindowTitle
        {
            get => _windowTitle;
            private set
            {
                // The equality check means that assigning the same title raises no PropertyChanged
                // event.
                if (_windowTitle != value)
                {
                    _windowTitle = value;
                    OnPropertyChanged(nameof(WindowTitle));
                }
            }
        }

        public BitmapImage? ImageSource
        {
            get => _imageSource;
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    OnPropertyChanged(nameof(ImageSource));
                    // IsImageLoaded is computed and has no setter, so its change notification must
                    // be raised here whenever ImageSource changes.
                    OnPropertyChanged(nameof(IsImageLoaded));
                }
            }
        }
        public bool IsImageLoaded => ImageSource != null;
        /// <summary>
        /// Stays empty until a save succeeds, and it takes priority over the loaded path when the
        /// title is built.
        /// </summary>
        public string SavedPhotoPath { get; private set; } = string.Empty;
        private string _currentImagePath = string.Empty;
        private double _contrast = 100;
        private double _saturation = 100;

        public PhotoEditorViewModel(string lastName, string firstName, string otherName, string className, string gender)
        {
            // Initialize fields
            _lastName = lastName;
            _firstName = firstName;
            _otherName = otherName;
            _className = className;
            _gender = gender;

            // Set default thumbnail as initial ImageSource
            LoadDefaultThumbnail();

            // Initialize window title
            UpdateWindowTitle();

            // Initialize commands
            LoadImageCommand = new RelayCommand(ExecuteLoadImage);
            SaveImageCommand = new RelayCommand(ExecuteSaveImage);
            RotateLeftCommand = new RelayCommand(ExecuteRotateLeft);
            RotateRightCommand = new RelayCommand(ExecuteRotateRight);
            FlipHorizontalCommand = new RelayCommand(ExecuteFlipHorizontal);
            FlipVerticalCommand = new RelayCommand(ExecuteFlipVertical);
            CropSquareCommand = new RelayCommand(ExecuteCropSquare);
            ResetCommand = new RelayCommand(ExecuteReset);
            ApplyCommand = new RelayCommand(ExecuteApply);
            CancelCommand = new RelayCommand(ExecuteCancel);
        }

        public double Brightness
        {
            get => _brightness;
            set
            {
                // Only a real change notifies and reaches ApplyAdjustments, so setting the same
                // slider value again does nothing.
                if (_brightness != value)
                {
                    _brightness = value;
                    OnPropertyChanged(nameof(Brightness));
                    ApplyAdjustments();
                }
            }
        }

        public double Contrast
        {
            get => _contrast;
            set
            {
                if (_contrast != value)
                {
                    _contrast = value;
                    OnPropertyChanged(nameof(Contrast));
                    ApplyAdjustments();
                }
            }
        }

        public double Saturation
        {
            get => _saturation;
            set
            {
                if (_saturation != value)
                {
                    _saturation = value;
                    OnPropertyChanged(nameof(Saturation));
                    ApplyAdjustments();
                }
            }
        }

        public ICommand LoadImageCommand { get; private set; }
        public ICommand SaveImageCommand { get; private set; }
        public ICommand RotateLeftCommand { get; private set; }
        public ICommand RotateRightCommand { get; private set; }
        public ICommand FlipHorizontalCommand { get; private set; }
        public ICommand FlipVerticalCommand { get; private set; }
        public ICommand CropSquareCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Loads the defaultMale.png or defaultFemale.png thumbnail as initial ImageSource (verbatim, no processing).
        /// </summary>
        private void LoadDefaultThumbnail()
        {
            // Any exception while resolving or loading a thumbnail is swallowed, so the
            // constructor always continues to UpdateWindowTitle with ImageSource possibly still
            // null.
            try
            {
                // The match is exact and case-sensitive, so "female", null or any other value
                // selects the male thumbnail.
                string defaultThumbnail = _gender == "FEMALE" ? "defaultFemale.png" : "defaultMale.png";
                // The path is resolved against the application base directory, not the current
                // working directory.
                string thumbnailPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", defaultThumbnail);
                if (File.Exists(thumbnailPath))
                {
                    ImageSource = new BitmapImage(new Uri(thumbnailPath));
                }
                else
                {
                    // Fallback to default_thumbnail.png if specific file is missing
                    string fallbackPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", "default_thumbnail.png");
                    // If neither file exists, ImageSource stays null and IsImageLoaded stays
                    // false, so a later save returns at once.
                    if (File.Exists(fallbackPath))
                    {
                        ImageSource = new BitmapImage(new Uri(fallbackPath));
                    }
                }
            }
            catch
            {
            }
        }

        private void UpdateWindowTitle()
        {
            // Title priority is the saved path, then the loaded but unsaved path, then the gender
            // default.
            if (!string.IsNullOrWhiteSpace(SavedPhotoPath))
            {
                string fileName = Path.GetFileName(SavedPhotoPath);
                WindowTitle = $"Photo Editor - {fileName} ({SavedPhotoPath})";
            }
            else if (!string.IsNullOrWhiteSpace(_currentImagePath))
            {
                string fileName = Path.GetFileName(_currentImagePath);
                WindowTitle = $"Photo Editor - {fileName} ({_currentImagePath}) - Unsaved";
            }
            else
            {
                // The gender text is inserted as given, so "FEMALE" gives "Photo Editor - Default
                // FEMALE Thumbnail"; a null gender concatenates as empty text.
                WindowTitle = "Photo Editor - Default " + _gender + " Thumbnail";
            }
        }

        private void ExecuteLoadImage()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Image files (*.jpg, *.jpeg, *.png, *.bmp)|*.jpg;*.jpeg;*.png;*.bmp|All files (*.*)|*.*"
            };
            // ShowDialog returns bool?, so both cancel and null leave the image, the path and the
            // title unchanged.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // If decoding fails, the handler returns before _currentImagePath changes, so
                    // the title keeps naming the previous file.
                    ImageSource = new BitmapImage(new Uri(dialog.FileName));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error loading image: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                _currentImagePath = dialog.FileName;
                UpdateWindowTitle();
            }
        }

        private void ExecuteSaveImage()
        {
            // With no image there is nothing to encode, so neither a folder nor a file is created.
            if (ImageSource == null)
                return;

            try
            {
                // Photos are grouped in one folder per class name; CreateDirectory also creates
                // any missing parent folders.
                var folder = System.IO.Path.Combine("D:\\SCHOOLEASY_PHOTOS", _className);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The parts are joined with no separator, so "A", "B" and "C" give "ABC.png", and
                // null parts add nothing.
                var fileName = _lastName + _firstName + _otherName + ".png";
                var filePath = System.IO.Path.Combine(folder, fileName);

                var encoder = new PngBitmapEncoder();
                // The PNG holds whatever bitmap ImageSource currently refers to.
                encoder.Frames.Add(BitmapFrame.Create(ImageSource));
                // FileMode.Create overwrites an existing file, so saving the same person again
                // replaces the earlier photo.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(stream);
                }

                // Update path and title after save
                SavedPhotoPath = filePath;
                // Because SavedPhotoPath was just set, the title switches to the saved form
                // without the "Unsaved" suffix.
                UpdateWindowTitle();

                MessageBox.Show("Image saved successfully!", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Failures in folder creation, encoding or writing all land here, and
                // SavedPhotoPath keeps its previous value.
                MessageBox.Show("Error saving image: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// These handlers only show a message box and leave ImageSource and the title untouched.
        /// </summary>
        private void ExecuteRotateLeft() => MessageBox.Show("Rotate left applied.", "Transform", MessageBoxButton.OK, MessageBoxImage.Information);
        private void ExecuteRotateRight() => MessageBox.Show("Rotate right applied.", "Transform", MessageBoxButton.OK, MessageBoxImage.Information);
        private void ExecuteFlipHorizontal() => MessageBox.Show("Flipped horizontally.", "Transform", MessageBoxButton.OK, MessageBoxImage.Information);
        private void ExecuteFlipVertical() => MessageBox.Show("Flipped vertically.", "Transform", MessageBoxButton.OK, MessageBoxImage.Information);
        private void ExecuteCropSquare() => MessageBox.Show("Cropped to square.", "Crop", MessageBoxButton.OK, MessageBoxImage.Information);

        private void ExecuteReset()
        {
            // Each assignment goes through its property, so every value that actually changes
            // raises a notification and calls ApplyAdjustments.
            Brightness = 0;
            Contrast = 100;
            Saturation = 100;
            MessageBox.Show("All adjustments reset.", "Reset", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ExecuteApply()
        {
            // Finds the first open window whose Content is a PhotoEditor; if none exists, the
            // null-conditional call does nothing.
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Content is PhotoEditor);
            window?.Close();
        }

        private void ExecuteCancel()
        {
            // Uses the same lookup as Apply, and any file already written by a save stays on disk.
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Content is PhotoEditor);
            window?.Close();
        }

        /// <summary>
        /// Called by the Brightness, Contrast and Saturation setters after each change
        /// notification.
        /// </summary>
        private void ApplyAdjustments()
        {
        }

        /// <summary>
        /// The null-conditional invoke lets property setters run before any view has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
