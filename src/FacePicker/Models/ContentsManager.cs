/*
 * Holds the one shared set of loaded images and runs batch work over them: loading from a file
 * list or folder, recognition and trimming, building preview candidates, saving, and copying
 * effect values. LoadImages disposes the previous images and fills a fresh collection with files
 * that have an accepted extension. DoRecognize, SaveImage and ImageEffectValueCopyAll then loop
 * over that collection. Trimming uses the setting picked by TrimmingPattern, while MakeCandidate
 * renders the first image once with every trimming setting. Long loops report progress as (total,
 * done) through an optional callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FacePicker.Models
{
    public class ContentsManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily by Contents; the private constructor keeps every caller on this one
        /// instance.
        /// </summary>
        private static ContentsManager _Instance;
        private System.Collections.ObjectModel.ObservableCollection<ImageItem> _ImageItems = new System.Collections.ObjectModel.ObservableCollection<ImageItem>();
        /// <summary>
        /// Preview copies of the first image, one per trimming setting; owned here and disposed
        /// when rebuilt or when images are reloaded.
        /// </summary>
        private List<ImageItem> _Candidate = new List<ImageItem>();
        private ContentsManager() { }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public static ContentsManager Contents
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ContentsManager();
                }
                return _Instance;
            }
        }

        public int TrimmingPattern { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<ImageItem> ImageItems
        {
            get { return _ImageItems; }
        }

        public TrimingParameter TargetTrimingParameter
        {
            // Falls back to a new default parameter when TrimmingPattern is past the end; with
            // three settings, a pattern of 3 yields the default rather than indexing out of range.
            get
            {
                TrimingParameter ret = new TrimingParameter();

                if (Settings.settings.TrimingSettingItems.Count() > this.TrimmingPattern)
                {
                    ret = Settings.settings.TrimingSettingItems[this.TrimmingPattern];
                }

                return ret;
            }
        }

        public bool ContentsAvailabled
        {
            // True once at least one image has an editor whose expanded rectangle is non-empty,
            // meaning recognition produced a region for it.
            get { return _Instance.ImageItems.Where(x => x.ImageEditer != null && x.ImageEditer.ExpandedImageRect != System.Drawing.Rectangle.Empty).Any(); }
        }

        public List<ImageItem> CandidateImageItems
        {
            get { return _Candidate; }
        }

        /// <summary>
        /// Set to make MakeCandidate rebuild even when candidates already exist.
        /// </summary>
        public bool RequiredReloadCandidate { get; set; }

        public bool LoadImages(string[] files)
        {
            // Disposes both candidate and current images before replacing them, so old instances
            // must not be used after this call; the collection object itself is replaced, so
            // holders of the previous ImageItems reference do not see the new items.
            foreach (var img in _Candidate)
            {
                img.Dispose();
            }
            _Candidate = new List<ImageItem>();
            foreach (var img in _ImageItems)
            {
                img.Dispose();
            }
            _ImageItems = new System.Collections.ObjectModel.ObservableCollection<ImageItem>();

            foreach (var file in VerifyFiles(files))
            {
                _ImageItems.Add(new ImageItem(file));
            }
            // False when no file passed the filter.
            return _ImageItems.Count > 0;
        }

        public bool DoRecognize(bool reTriming = false, Action<int, int> progressCallback = null)
        {
            bool ret = true;
            try
            {
                int cnt = 0;
                foreach (var image in _ImageItems)
                {
                    // reTriming re-applies the current trimming to existing results instead of
                    // running recognition again.
                    if (reTriming)
                    {
                        image.ReTriming(this.TargetTrimingParameter);
                    }
                    else
                    {
                        image.DoRecognize(this.TargetTrimingParameter, true);
                    }

                    if (progressCallback != null)
                    {
                        // Reports (total, done); with 5 images the calls are (5,1) through (5,5).
                        progressCallback(_ImageItems.Count, ++cnt);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception discards all loaded images, not only the failing one, and shows an
                // error box, so callers get false and an empty collection.
                ret = false;
                foreach (var image in _ImageItems)
                {
                    image.Dispose();
                }
                _ImageItems = new System.Collections.ObjectModel.ObservableCollection<ImageItem>();
                MessageBox.Show("予期せぬエラーが発生しました。\r\n\r\nメモリー不足の可能性があります。\r\n読み込む画像枚数を減らし再度実行してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on both success and failure to reclaim memory used by image processing.
                System.GC.Collect();
            }
            return ret;
        }

        public bool LoadImages(string folderPath)
        {
            // Returns false after a message when the folder is missing; otherwise only top-level
            // files are taken and then filtered by the array overload.
            if (!System.IO.Directory.Exists(folderPath))
            {
                MessageBox.Show("指定したフォルダが存在しません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            var paths = System.IO.Directory.GetFiles(folderPath);

            return LoadImages(paths);
        }

        public void MakeCandidate(Action<int, int> progressCallback = null)
        {
            // Rebuilds only when there are no candidates yet or a reload was requested; otherwise
            // the existing candidates are kept.
            if (_Candidate == null || _Candidate.Count == 0 || RequiredReloadCandidate)
            {
                RequiredReloadCandidate = false;
                _Candidate?.ForEach(img => img.Dispose());
                _Candidate = new List<ImageItem>();
                // With no loaded images the candidate list stays empty, and the reload flag has
                // already been cleared.
                if (_ImageItems == null || _ImageItems.Count < 1) { return; }

                int cnt = 0;
                foreach (var setting in Settings.settings.TrimingSettingItems)
                {
                    // Each candidate is a separate ImageItem loaded from the first image's file,
                    // so settings do not affect one another or the loaded images.
                    ImageItem image = new ImageItem(_ImageItems[0].SourceFilePath);
                    image.DoRecognize(setting, true);
                    _Candidate.Add(image);
                    if (progressCallback != null) { progressCallback(Settings.settings.TrimingSettingItems.Count, ++cnt); }
                }
            }
        }

        public void SaveImage(string path, Action<int, int> progressCallback = null)
        {
            int cnt = 0;
            foreach (var image in _ImageItems)
            {
                // Each image writes itself under path; progress follows the same (total, done)
                // pattern.
                image.SaveImage(path);
                if (progressCallback != null) { progressCallback(_ImageItems.Count, ++cnt); }
            }
        }

        public void ImageEffectValueCopyAll(ImageItem srcItem)
        {
            foreach (var destItem in _ImageItems)
            {
                // Skips the source so only the other images take its values; CommitEditing then
                // applies them to each destination.
                if (destItem.Equals(srcItem))
                {
                    continue;
                }
                destItem.BrightnessValue = srcItem.BrightnessValue;
                destItem.ContrastValue = srcItem.ContrastValue;
                destItem.SharpnessValue = srcItem.SharpnessValue;
                destItem.ColorEffectRedValue = srcItem.ColorEffectRedValue;
                destItem.ColorEffectGreenValue = srcItem.ColorEffectGreenValue;
                destItem.ColorEffectBlueValue = srcItem.ColorEffectBlueValue;
                destItem.CommitEditing();
            }
        }

        private string[] VerifyFiles(string[] files)
        {
            List<string> ret = new List<string>();

            foreach (var fileName in files)
            {
                // Both sides are lowercased, so "photo.JPG" matches an entry ".jpg" or ".JPG";
                // files with no extension or that do not exist are dropped, and input order is
                // kept.
                string fileExt = System.IO.Path.GetExtension(fileName).ToLower();
                if (fileExt != "" && Settings.settings.AcceptFileKind.Where(x => x.ToLower() == fileExt).Any() && System.IO.File.Exists(fileName))
                {
                    ret.Add(fileName);
                }
            }
            return ret.ToArray();
        }
    }
}
