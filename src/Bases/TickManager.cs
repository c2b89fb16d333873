/*
 * Per-frame hook for the game loop whose Update body does nothing.
 */
namespace Bases
{
    public class TickManager
    {
        /// <summary>
        /// 每帧由GameManager驱动，C#侧没有注册的tick
        /// </summary>
        public static void Update()
        {
        }
    }
}
