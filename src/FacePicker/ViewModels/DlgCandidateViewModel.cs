/*
 * Gives a dialog the candidate image list held by the shared ContentsManager.Contents object, read
 * fresh on each get with no caching or change notification.
 */
using System.Collections.Generic;

namespace FacePicker.ViewModels
{
    public class DlgCandidateViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public DlgCandidateViewModel()
        {
        }

        public List<Models.ImageItem> CandidateItems
        {
            get
            {
                return Models.ContentsManager.Contents.CandidateImageItems;
            }
        }

    }
}
