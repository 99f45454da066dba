using System;
using System.Windows.Media.Imaging;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>Knowledge-base search icon of the home page's support resources.</summary>
    public class IconSearch : ImageEx
    {
        public IconSearch()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Search.png", UriKind.Relative));
        }
    }

    /// <summary>Forum and support-site icon of the home page's support resources.</summary>
    public class IconHeads : ImageEx
    {
        public IconHeads()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Heads.png", UriKind.Relative));
        }
    }

    /// <summary>Support-case icon of the home page's support resources.</summary>
    public class IconHead : ImageEx
    {
        public IconHead()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Head.png", UriKind.Relative));
        }
    }

    /// <summary>Collect-files icon of the home page's support resources.</summary>
    public class IconFolders : ImageEx
    {
        public IconFolders()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Folders.png", UriKind.Relative));
        }
    }

    /// <summary>Contact-support icon of the home page's support resources.</summary>
    public class IconEmail : ImageEx
    {
        public IconEmail()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Email.png", UriKind.Relative));
        }
    }

    /// <summary>Training icon of the home page's support resources.</summary>
    public class IconTraining : ImageEx
    {
        public IconTraining()
        {
            this.Source = new BitmapImage(new Uri("/SharedUi3;component/Images/Training.png", UriKind.Relative));
        }
    }
}
