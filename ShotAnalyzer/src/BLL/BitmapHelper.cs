/*
 * Builds WPF BitmapImage objects for the program's playback, scene-navigation, message and logo
 * icons from image resources compiled into the executing assembly. Each public getter passes one
 * fixed relative path to GetImageFromAssembly, which turns it into a component URI and creates a
 * new BitmapImage on every call, so nothing is cached. The lazily created singleton carries no
 * state, and none of the static getters use it.
 */
using System;
using System.Windows.Media.Imaging;

namespace ShotAnalyzer.BLL
{
    public sealed class BitmapHelper
    {
        // file paths
        private const String FILE_ANIM_START = "images/startPfeil.png";
        private const String FILE_ANIM_START_DISABLED = "images/start_dis.png";
        private const String FILE_ANIM_PAUSE = "images/pause.png";
        private const String FILE_ANIM_STOP = "images/stop.png";
        private const String FILE_ANIM_STOP_DISABLED = "images/stop_dis.png";
        private const String FILE_SCENE_BACK = "images/back.png";
        private const String FILE_SCENE_BACK_DISABLED = "images/back_dis.png";
        private const String FILE_SCENE_NEXT = "images/next.png";
        private const String FILE_SCENE_NEXT_DISABLED = "images/next_dis.png";
        private const String FILE_MESSAGE_INFO = "images/info.png";
        private const String FILE_MESSAGE_ERROR = "images/error.png";
        private const String FILE_MESSAGE_QUESTION = "images/question.png";
        private const String FILE_LOGO_PRODUCT = "images/logo_product_white.png";

        #region variables

        /// <summary>
        /// Marked volatile so that a thread reading it without the lock in getInstance sees either
        /// null or a fully constructed object.
        /// </summary>
        private static volatile BitmapHelper instance = null;

        private static object m_lock = new object();

        #endregion variables

        #region constructor

        private BitmapHelper()
        {
        }

        #endregion constructor

        #region singleton

        /// <summary>
        /// The first null check skips the lock once the instance exists, and the second, inside the
        /// lock, stops two threads that both saw null from each creating an object.
        /// </summary>
        public static BitmapHelper getInstance()
        {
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

        #endregion singleton

        #region private helper methods

        /// <summary>
        /// For an assembly named App and the filename images/info.png, the URI becomes
        /// /App;component/images/info.png, so the image must be embedded as a resource in the same
        /// assembly as this code.
        /// </summary>
        public static BitmapImage GetImageFromAssembly(String filename)
        {
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            return new BitmapImage(
                new Uri(string.Format("/" + assemblyName + @";component/{0}", filename),
                UriKind.Relative));
        }

        #endregion private helper methods

        #region public helper methods

        /// <summary>
        /// Playback and scene buttons have enabled and disabled icon pairs, while pause has only
        /// one icon.
        /// </summary>
        public static BitmapImage GetImageAnimStart()
        {
            return GetImageFromAssembly(FILE_ANIM_START);
        }

        public static BitmapImage GetImageAnimStartDisabled()
        {
            return GetImageFromAssembly(FILE_ANIM_START_DISABLED);
        }

        public static BitmapImage GetImageAnimPause()
        {
            return GetImageFromAssembly(FILE_ANIM_PAUSE);
        }

        public static BitmapImage GetImageAnimStop()
        {
            return GetImageFromAssembly(FILE_ANIM_STOP);
        }

        public static BitmapImage GetImageAnimStopDisabled()
        {
            return GetImageFromAssembly(FILE_ANIM_STOP_DISABLED);
        }

        public static BitmapImage GetImageSceneNext()
        {
            return GetImageFromAssembly(FILE_SCENE_NEXT);
        }

        public static BitmapImage GetImageSceneNextDisabled()
        {
            return GetImageFromAssembly(FILE_SCENE_NEXT_DISABLED);
        }

        public static BitmapImage GetImageSceneBack()
        {
            return GetImageFromAssembly(FILE_SCENE_BACK);
        }

        public static BitmapImage GetImageSceneBackDisabled()
        {
            return GetImageFromAssembly(FILE_SCENE_BACK_DISABLED);
        }

        /// <summary>
        /// The message icons are loaded the same way as the button icons.
        /// </summary>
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

        #endregion public helper methods

        /// <summary>
        /// Public entry point for the logo, forwarding to the private product-logo loader.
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
