/*
 * Registers itself with a UV texture animator and, in PlayEnd, calls a Lua function if one was
 * given.
 */
namespace LuaFramework
{
    /// <summary>
    /// 基础的UV动画控制类，（整张图用同样的参数）
    /// </summary>
    public class BaseUVControl : IUVControl 
    {
        LuaInterface.LuaTable luat;
        LuaInterface.LuaFunction luaFun;

        public BaseUVControl(UVTextureAnimator uvAnimator, LuaInterface.LuaFunction luaFun,LuaInterface.LuaTable luat)
        {
            this.luat = luat;
            this.luaFun = luaFun;
            uvAnimator.SetUVControl(this);
        }

        public void PlayEnd()
        {
            //UVTextureAnimator是被设计用来循环播放的动画，也就是无限播放。但是偶尔有一两个例外又想让他的动画播完隐藏公有的超始结束位置(Start End)。				
            if (luaFun != null)
            {
                //执行播放完毕的脚本代码
                if (luat != null)
                {
                    // If a table was given, it is passed as the only argument; otherwise the
                    // function is called with no arguments.
                    luaFun.Call(luat);
                }
                else
                {
                    luaFun.Call();
                }
                
            }
           
        }
    }
}
