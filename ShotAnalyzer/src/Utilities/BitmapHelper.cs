using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ShotAnalyzer.Utilities
{
    /// <summary>
    /// Singleton class including picture-paths of icons
    /// </summary>
    internal sealed class BitmapHelper
    {
        /// <summary>
        /// Paths are relative to the project root and must match the files' Resource build action,
        /// or loading the image fails.
        /// </summary>
        private const string FILE_ANIM_START = "images/startPfeil.png";
        private const string FILE_ANIM_START_DISABLED = "images/start_dis.png";
        private const string FILE_ANIM_PAUSE = "images/pause.png";
        private const string FILE_ANIM_STOP = "images/stop.png";
        private const string FILE_ANIM_STOP_DISABLED = "images/stop_dis.png";
        private const string FILE_SCENE_BACK = "images/back.png";
        private const string FILE_SCENE_BACK_DISABLED = "images/back_dis.png";
        private const string FILE_SCENE_NEXT = "images/next.png";
        private const string FILE_SCENE_NEXT_DISABLED = "images/next_dis.png";
        private const string FILE_MESSAGE_INFO = "images/info.png";
        private const string FILE_MESSAGE_ERROR = "images/error.png";
        private const string FILE_MESSAGE_QUESTION = "images/question.png";
        private const string FILE_LOGO_PRODUCT = "images/logo_product_white.png";


        /// <summary>
        /// 'DCL' - Double-checked locking pattern
        /// </summary>
        private static volatile BitmapHelper instance = null;

        /// <summary>
        /// Used only to serialise the first creation in getInstance.
        /// </summary>
        private static object m_lock = new object();

        /// <summary>
        /// Private so the only way to get an instance is getInstance.
        /// </summary>
        private BitmapHelper()
        {
        }

        public static BitmapHelper getInstance()
        {
            // The first check skips taking the lock once the instance exists; the second check
            // inside the lock stops two threads that both passed the first check from each
            // creating an instance.
            if (instance == null)
            {
                lock (m_lock)
                {
                    if (instance == null)
                    {
                        instance = new BitmapHelper();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Get desired image from given assembly.
        /// </summary>
        /// <param name="filename">Name of the image-file</param>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageFromAssembly(string filename)
        {
            // Reading the name at runtime keeps the URI valid if the assembly is renamed; the
            // images must be compiled into this same assembly as Resource items.
            string assemblyname = Assembly.GetExecutingAssembly().GetName().Name;
            // Builds a relative pack URI, e.g. "images/info.png" in assembly "ShotAnalyzer"
            // becomes "/ShotAnalyzer;component/images/info.png". The filename is inserted
            // unchanged, so it must use forward slashes and be relative to the project root.
            string uri = String.Format("/" + assemblyname + ";component/{0}", filename);
            Uri pic = new Uri(uri, UriKind.Relative);
            // A new BitmapImage is created on every call and nothing is cached, so callers
            // comparing or reusing images get distinct objects.
            BitmapImage icon = new BitmapImage(pic);
            return icon;
        }



        /// <summary>
        /// Get desired image for arrow until '< Start'
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        /// </summary>
        public static BitmapImage GetImageAnimStart()
        {
            return GetImageFromAssembly(FILE_ANIM_START);
        }

        /// <summary>
        /// Get desired image for arrow until 'Start >'
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        /// </summary>
        public static BitmapImage GetImageAnimStartDisabled()
        {
            return GetImageFromAssembly(FILE_ANIM_START_DISABLED);
        }

        /// <summary>
        /// Get desired image for rectangle 'Pause'
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        /// </summary>
        public static BitmapImage GetImageAnimPause()
        {
            return GetImageFromAssembly(FILE_ANIM_PAUSE);
        }

        /// <summary>
        /// Get desired image for rounded rectangle 'Stop'
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        /// </summary>
        public static BitmapImage GetImageAnimStop()
        {
            return GetImageFromAssembly(FILE_ANIM_STOP);
        }

        /// <summary>
        /// Get desired image for rounded rectangle 'Stop'
        /// </summary>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageAnimStopDisabled()
        {
            return GetImageFromAssembly(FILE_ANIM_STOP_DISABLED);
        }

        /// <summary>
        /// Get desired image for arrow until 'Start >'
        /// </summary>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageSceneNext()
        {
            return GetImageFromAssembly(FILE_SCENE_NEXT);
        }

        /// <summary>
        /// Get desired image for arrow until 'Start >'
        /// </summary>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageSceneNextDisabled()
        {
            return GetImageFromAssembly(FILE_SCENE_NEXT_DISABLED);
        }

        /// <summary>
        /// Get desired image for arrow until 'Start >'
        /// </summary>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageSceneBack()
        {
            return GetImageFromAssembly(FILE_SCENE_BACK);
        }

        /// <summary>
        /// Get desired image for arrow until 'Start >'
        /// </summary>
        /// <returns><see cref="System.Windows.Media.Imaging.BitmapImage"/></returns>
        public static BitmapImage GetImageSceneBackDisabled()
        {
            return GetImageFromAssembly(FILE_SCENE_BACK_DISABLED);
        }


        public static BitmapImage GetImageMessageInfo()
        {
            return GetImageFromAssembly(FILE_MESSAGE_INFO);
        }

        public static BitmapImage GetImageMessageError()
        {
            return GetImageFromAssembly(FILE_MESSAGE_ERROR);
        }

        public static BitmapImage GetImageMessageQuestion()
        {
            return GetImageFromAssembly(FILE_MESSAGE_QUESTION);
        }

        /// <summary>
        /// Public entry point for the logo; it forwards to the product logo.
        /// </summary>
        public static BitmapImage GetImageLogo()
        {
            return GetImageLogoProduct();
        }

        private static BitmapImage GetImageLogoProduct()
        {
            return GetImageFromAssembly(FILE_LOGO_PRODUCT);
        }
    }
}
