/*
 * Counts frames and, once at least a second has passed, turns the count into frames per second,
 * which OnGUI draws as a label.
 */
using UnityEngine;

namespace Debugger
{
    /// <summary>
    /// 每秒帧数
    /// </summary>
    public class FpsCounter : MonoBehaviour
    {
        public int fps;
        private int frames;
        private float lastTime;

        void Start()
        {
            lastTime = Time.time;
        }

        void Update()
        {
            frames++;
            // Example: 61 frames over 1.02 s gives 59.8, which the cast truncates to 59.
            if (Time.time - lastTime >= 1)
            {
                fps = (int)(frames / (Time.time - lastTime));
                frames = 0;
                lastTime = Time.time;
            }
        }

        void OnGUI()
        {
            GUILayout.Label("FPS:" + fps);
        }
    }
}
