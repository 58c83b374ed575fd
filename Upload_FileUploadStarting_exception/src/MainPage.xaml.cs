/*
 * A Silverlight upload control: a button opens the RadUpload file dialog, selected files upload at
 * once to a handler URL, and the uploaded file names are then listed in a listbox. Settings held
 * in the private fields reach the uploader only once, in the Loaded handler, which also attaches
 * the upload event handlers that Unloaded detaches. During an upload, the listbox is swapped for a
 * progress panel, and the panel is swapped back when the upload finishes. The listbox is rebuilt
 * from the uploader's Items collection, and the Delete key removes selected names from both the
 * listbox and Items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Upload_FileUploadStarting_exception
{
    public partial class MainPage : UserControl
    {
        #region attributes.


        private Brush _BackColour;

        /// <summary>
        /// Kept with a trailing '/' by the UploadType getter, then appended to _UploadDestination.
        /// </summary>
        private string _UploadType = string.Empty;
        private string _UploadServiceUrl = "../RadSilverlightUploadHandler.ashx";
        private string _FileFilter = "All Files (*.*)|*.*";

        /// <summary>
        /// Sizes are held in kilobytes and converted to bytes only when Loaded copies them to the
        /// uploader.
        /// </summary>
        private int _MaxFileSizeInKilobytes = 1024 * 3;
        private int _MaxUploadSizeInKilobytes = 1024 * 10;

        private int _ParentId = 0;

        private string strSelectedFileName = string.Empty;

        /// <summary>
        /// Each MainPage instance has its own uploader and Items collection.
        /// Handlers attached on Loaded must be detached on Unloaded, or repeated loads would stack
        /// handlers and each event would fire more than once per page.
        /// </summary>
        private RadUpload ruAttachments = new RadUpload();
        
        private OpenFileDialog dialog = new OpenFileDialog();

        private string _UploadDestination = @"UserUploads/";
        private string _UploadButtonText = "Upload";

        /// <summary>
        /// Fallback layout size for when the control's own Height or Width is not used.
        /// </summary>
        private double UserControlHeight = 190;
        private double UserControlWidth = 400;

        /// <summary>
        /// Collects the names removed with the Delete key; entries are only ever added here.
        /// </summary>
        private List<string> FilesMarkedForDeletion = new List<string>();

        #endregion

        #region Silverlight UserControl.

        public MainPage()
        {
            InitializeComponent();

            // Register the event handler for the load event.
            this.Loaded += this.MainPage_Loaded;
            this.Unloaded += this.MainPage_Unloaded; 
        }
        
        /// <summary>
        /// Each removal builds a new delegate for the same method on this instance, which removes
        /// the matching handler attached in MainPage_Loaded.
        /// </summary>
        void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ruAttachments.FileUploadStarting -= new EventHandler<FileUploadStartingEventArgs>(ruAttachments_FileUploadStarting);
                ruAttachments.UploadStarted -= new UploadStartedEventHandler(ruAttachments_UploadStarted);
                ruAttachments.UploadFinished -= new RoutedEventHandler(ruAttachments_UploadFinished);
                ruAttachments.ProgressChanged -= new RoutedEventHandler(ruAttachments_ProgressChanged);
                ruAttachments.FileUploadFailed -= new FileUploadFailedEventHandler(ruAttachments_FileUploadFailed);
                ruAttachments.FileCountExceeded -= new RoutedEventHandler(ruAttachments_FileCountExceeded);
                ruAttachments.FileTooLarge -= new FileTooLargeEventHandler(ruAttachments_FileTooLarge);
            }
            catch
            {
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // An exception at any step skips every later step, so the uploader can be left partly
            // configured and the layout unsized.
            try
            {
                // The property values are read here once, so changes to them after Loaded do not
                // reach the uploader.
                ruAttachments.UploadServiceUrl = this.UploadServiceUrl;
                // Kilobytes to bytes. The default 3072 KB gives 3,145,728 bytes. The multiply is
                // done in int, so values above about 2,097,151 KB overflow.
                ruAttachments.MaxFileSize = this.MaxFileSizeInKilobytes * 1024;
                // The default 10240 KB gives 10,485,760 bytes, with the same int arithmetic.
                ruAttachments.MaxUploadSize = this.MaxUploadSizeInKilobytes * 1024;
                ruAttachments.Filter = this.FileFilter;
                ruAttachments.TargetFolder = this.UploadDestination;
                // With automatic upload on, files start uploading as soon as they are chosen in
                // the dialog.
                ruAttachments.IsAutomaticUpload = true;
                ruAttachments.OverwriteExistingFiles = true;
                ruAttachments.IsPauseEnabled = false;
                ruAttachments.FileUploadStarting += new EventHandler<FileUploadStartingEventArgs>(ruAttachments_FileUploadStarting);
                ruAttachments.UploadStarted += new UploadStartedEventHandler(ruAttachments_UploadStarted);
                ruAttachments.UploadFinished += new RoutedEventHandler(ruAttachments_UploadFinished);
                ruAttachments.ProgressChanged += new RoutedEventHandler(ruAttachments_ProgressChanged);
                ruAttachments.FileUploadFailed += new FileUploadFailedEventHandler(ruAttachments_FileUploadFailed);
                ruAttachments.FileCountExceeded += new RoutedEventHandler(ruAttachments_FileCountExceeded);
                ruAttachments.FileTooLarge += new FileTooLargeEventHandler(ruAttachments_FileTooLarge);
                
                btnUpLoad.Content = this.UploadButtonText;

                if ((!Double.IsNaN(this.Height)) || this.Height > 0)
                {
                    this.UserControlHeight = this.Height;
                }

                if ((!Double.IsNaN(this.Width)) || this.Width > 0)
                {
                    this.UserControlWidth = this.Width;
                }

                LayoutRoot.Height = this.UserControlHeight;
                LayoutRoot.Width = this.UserControlWidth;

                // The listbox takes the height left under the header and button; for example, 190
                // - (30 + 25) = 135 with a 30 header and a 25 button.
                lstFiles.Height = (LayoutRoot.Height - (brdHeader.Height + btnUpLoad.Height));

            }
            catch
            {
            }
        }

        #endregion 

        #region Helper methods.
        
        #region properties 

        /// <summary>
        /// returns a value indicating if there is filenames in the listbox 
        /// </summary>
        public Boolean IsDirty
        {
            get
            {
                // True while the listbox shows at least one file name.
                return lstFiles.Items.Count > 0;                
            }
        }

        /// <summary>
        /// returns teh names of files that are currently in listbox...
        /// </summary>
        public List<string> UploadedFiles
        {
            get
            {
                // A new list is built on each call, so changing the returned list does not change
                // the listbox.
                List<string> files = new List<string>();
                for (int i = 0; i < lstFiles.Items.Count; i++)
                {
                    files.Add(lstFiles.Items[i].ToString());
                }
                return files;
            }
        }

        #region RadUpload ruAttachments event handlers.

        void ruAttachments_FileUploadStarting(object sender, FileUploadStartingEventArgs e)
        {
            // Adds the same "UserId" parameter, with value "1000", to every file the uploader
            // sends.
            e.FileParameters.Add("UserId", "1000");
        }


        void ruAttachments_UploadStarted(object sender, UploadStartedEventArgs e)
        {
            // The progress panel replaces the file list until UploadFinished swaps them back.
            this.lstFiles.Visibility = Visibility.Collapsed;
            this.spProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// updates the progress bar during an active upload...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ruAttachments_ProgressChanged(object sender, RoutedEventArgs e)
        {
            // Any failure while updating progress is swallowed, so the progress display simply
            // stays as it was.
            try
            {
                //set the progress bar to the current file's progress... 
                pb.Value = ruAttachments.CurrentSession.CurrentFileProgress;

                //compute completion percentage...
                int percentcomplete = Math.Max(0, Math.Min(100, System.Convert.ToInt32(((pb.Value / (pb.Maximum - pb.Minimum) * 100)))));

                //display compelition percent... 
                this.loadingPercentage.Text = (percentcomplete.ToString() + " %");

                //rename the progress label... 
                if(System.Convert.ToInt32(((pb.Value / (pb.Maximum - pb.Minimum) * 100))) == 100)
                {
                    this.loadingText.Text = "Loaded    ";
                }
           
            }
            catch
            {
            }
        }

        void ruAttachments_FileUploadFailed(object sender, FileUploadFailedEventArgs e)
        {
            MessageBox.Show(e.ErrorMessage, "Upload Error", MessageBoxButton.OK);
        }

        void ruAttachments_FileTooLarge(object sender, FileEventArgs e)
        {
            // The limit shown is the per-file MaxFileSize in bytes that Loaded set from
            // MaxFileSizeInKilobytes.
            MessageBox.Show("Unable to upload file (" + e.SelectedFile.Name + ") because at " + e.SelectedFile.Size.ToString() + "bytes, it exceeds the" +
                    " maximum upload size of " + ruAttachments.MaxFileSize.ToString() + "bytes.", "Upload Error", MessageBoxButton.OK);
        }


        void ruAttachments_FileCountExceeded(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Unable to complete uploading all files because the maximum number of files" + @" that can be uploaded (" +
                             ruAttachments.MaxFileCount + ") has been exceeded.", "Upload Error", MessageBoxButton.OK);
        }

        void ruAttachments_UploadFinished(object sender, RoutedEventArgs e)
        {
            // Restores the list, hides the progress panel and resets the bar and label for the
            // next upload.
            this.lstFiles.Visibility = Visibility.Visible;
            this.spProgress.Visibility = Visibility.Collapsed;
            this.pb.Value = pb.Minimum;
            this.loadingText.Text = "Loading... ";
 
            // Adds the names of newly uploaded items to the list; names already shown are not
            // added twice.
            FillListBoxWithUploadFiles();
        }

        #endregion

        private void btnUpLoad_Click(object sender, RoutedEventArgs e)
        {
            // The uploader's own dialog is opened, so its Filter, set in Loaded, limits the choice
            // of files.
            ruAttachments.ShowFileDialog();
        }


        /// <summary>
        /// handles the key pressed events, if the delete key is pressed 
        /// marks item for deletion... 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstFiles_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch(e.Key)
                {
                    case  Key.Delete:
                        if (lstFiles.SelectedItems != null && lstFiles.SelectedItems.Count > 0)
                        {
                            // For each selected name, the uploader's Items are scanned from the
                            // end, so removing an item does not shift the indexes still to be
                            // visited.
                            for (int i = 0; i < lstFiles.SelectedItems.Count; i++)
                            {
                                for (int j = ruAttachments.Items.Count - 1; j >= 0; j--)
                                {
                                    RadUploadItem item = ruAttachments.Items[j] as RadUploadItem;
                                    if (item != null)
                                    {

                                        if (item.FileName == lstFiles.SelectedItems[i].ToString())
                                        {
                                            FilesMarkedForDeletion.Add(lstFiles.SelectedItems[i].ToString());

                                            // The matching item is removed from the page's
                                            // uploader collection, so it drops out of the rebuild
                                            // below.
                                            ruAttachments.Items.Remove(item);
                                            
                                        }
                                    }

                                }
                            }

                            // The list is cleared and refilled from the uploader's remaining
                            // Items, so the removed names disappear from view.
                            lstFiles.Items.Clear();
                            FillListBoxWithUploadFiles();
                            DeleteFilesMarkedForDeletion();
                        }
                        break;
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Only the listbox and the progress panel are reset; the uploader's Items stay, so the
        /// next FillListBoxWithUploadFiles call adds their names back.
        /// </summary>
        public void ClearUploadedFiles()
        {
            UploadedFiles.Clear(); 
            this.lstFiles.Items.Clear();
            this.spProgress.Visibility = Visibility.Collapsed; 
        }

        #region helpers


       

         /// <summary>
         /// Adds each item's FileName that is not already listed; names in the listbox that are not
         /// in Items are left in place.
         /// </summary>
         private void FillListBoxWithUploadFiles()
         {
             try
             {
                 for (int i = 0; i < ruAttachments.Items.Count; i++)
                 {
                     RadUploadItem item = ruAttachments.Items[i] as RadUploadItem;

                     if (item != null)
                     {
                         if (!lstFiles.Items.Contains(item.FileName))
                         {
                             lstFiles.Items.Add(item.FileName);
                         }
                     }
                 }
             }
             catch
             {
             }

         }


        

       
         #endregion 

        #endregion

         /// <summary>
         /// A brush to set the background colour property of the control... 
         /// </summary>
         public Brush BackColour
         {
             get
             {
                 return _BackColour;
             }
             set
             {
                 _BackColour = value;
                 // The brush is applied to LayoutRoot at once, as well as being stored.
                 this.LayoutRoot.Background = _BackColour;
             }
         }

         /// <summary>
         /// This property is used to set the destination to upload the file to...     
         /// </summary>
         public string UploadDestination
         {
             get
             {
                 // With UploadType "docs", the destination "UserUploads/" becomes
                 // "UserUploads/docs/"; later reads find that ending and do not append it again.
                 if (this.UploadType.Length > 0)
                 {
                     if (!_UploadDestination.EndsWith(UploadType))
                     {
                         _UploadDestination += UploadType;
                     }
                 }

                 return _UploadDestination;
             }
         }


         /// <summary>
         /// Last part of UploadDestination... 
         /// </summary>
         public string UploadType
         {
             get
             {
                 // Trailing '/' characters (Path.AltDirectorySeparatorChar) are trimmed and
                 // exactly one is added, so "docs//" and "docs" both become "docs/"; the result is
                 // also stored back.
                 _UploadType = _UploadType.TrimEnd(Path.AltDirectorySeparatorChar) + Path.AltDirectorySeparatorChar;
                 return _UploadType;
             }
             set
             {
                 _UploadType = value;
             }
         }

         /// <summary>
         /// Gets or sets the Upload Service URL...
         /// </summary>
         public string UploadServiceUrl
         {
             get
             {
                 // The default is a path relative to the page that hosts the application.
                 return _UploadServiceUrl;
             }
             set
             {
                 _UploadServiceUrl = value;
             }
         }

         /// <summary>
         /// Sets the text that is displayed on the upload button to call the control to upload a file... 
         /// </summary>
         public string UploadButtonText
         {
             get
             {
                 return _UploadButtonText;
             }
             set
             {
                 _UploadButtonText = value;
             }
         }

         /// <summary>
         /// Sets the file filter property that sets the files that can be uploaded... 
         /// </summary>
         public string FileFilter
         {
             get
             {
                 return _FileFilter;
             }
             set
             {
                 _FileFilter = value;
                 // Also copied to the page's own OpenFileDialog; the uploader gets the filter only
                 // in Loaded.
                 dialog.Filter = _FileFilter;
             }
         }


         /// <summary>
         /// Sets the Parent Id property... 
         /// </summary>
         public int ParentId
         {
             get
             {
                 // Only stored and returned here.
                 return _ParentId;
             }
             set
             {
                 _ParentId = value;
             }
         }

         /// <summary>
         /// Sets the maximum file size in kilobytes...
         /// </summary>
         public int MaxFileSizeInKilobytes
         {
             get
             {
                 return _MaxFileSizeInKilobytes;
             }
             set
             {
                 // Takes effect only when MainPage_Loaded next runs, where it is multiplied by
                 // 1024.
                 _MaxFileSizeInKilobytes = value;

             }
         }

         /// <summary>
         /// Gets or sets the Maximum upload size in kilobytes... 
         /// </summary>
         public int MaxUploadSizeInKilobytes
         {
             get
             {
                 return _MaxUploadSizeInKilobytes;
             }
             set
             {
                 // Also applied only at Loaded, as MaxUploadSize in bytes.
                 _MaxUploadSizeInKilobytes = value;
             }
         }

         #endregion
       


         #region Overriden methods.

         public void DeleteFilesMarkedForDeletion()
         {

         }

         #endregion 
    }
}
