/*
 * Runs from the packaged content path without extracting. StartLoad sets inPlace so that ResPath
 * points there, repoints LoadManager's base URL, and starts the resource update.
 */
namespace LuaFramework
{
    /// <summary>
    /// 不释放资源，直接使用包内(StreamingAssets)的资源，然后进入更新
    /// </summary>
    public class AssetLibLoadHelper
    {
        public static bool inPlace = false;

        /// <summary>
        /// 资源所在目录：包内目录或数据目录
        /// </summary>
        public static string ResPath
        {
            get { return inPlace ? Util.AppContentPath() : Util.DataPath; }
        }

        public static void StartLoad()
        {
            inPlace = true;
            LoadManager.m_BaseDownloadingURL = "file://" + Util.AppContentPath();
            GameManager.Instance.StartUpdateResource();
        }
    }
}
