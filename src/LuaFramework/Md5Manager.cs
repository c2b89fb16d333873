/*
 * Keeps two static tables of resource entries, one loaded from the local files.txt and one filled
 * from server data, and compares them to decide whether a downloaded file is current. InitLocal
 * must run first, because it sets the base path used for disk checks and loads the local table.
 * AddServer and UpdateLocalRes add or overwrite entries by name. IsCorrect checks one file against
 * both tables, and SaveLocal writes the local table back to files.txt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework {
public class Md5Manager
{
     private static  Dictionary<string,UpdateResInfo> localResDict;
     private static  Dictionary<string,UpdateResInfo> serverResDict;

    private static string m_FileURL;
    public Md5Manager() { }

    public static void InitLocal(){
        // 计算本地文件路径
        string relPath = Util.GetRelativePath();
        m_FileURL = relPath.Replace("file://",string.Empty);
        localResDict = UpdateResInfo.GetAllResInfoDict(Util.DataPath+"files.txt");
        
    }
    public static void AddServer(string name,string md5,string size,string sourceName){
        if(serverResDict == null) serverResDict = new Dictionary<string,UpdateResInfo>();
        if(serverResDict.ContainsKey(name)){
            // An existing entry keeps its original sourceName; only md5 and size are replaced.
            serverResDict[name].md5 = md5;
            serverResDict[name].size = size;
        }else{
            UpdateResInfo info = new UpdateResInfo(name,md5,size);
            info.sourceName = sourceName;
            serverResDict.Add(info.name,info);
        }
    }
    public static UpdateResInfo GetLocalRes(string name){
        if(localResDict!=null&&localResDict.ContainsKey(name)){
            return localResDict[name];
        }
        // 不存在，返回null
        return null;
    }
    public static UpdateResInfo GetServerRes(string name){
        if(serverResDict!=null&&serverResDict.ContainsKey(name)){
            return serverResDict[name];
        }
        // 不存在，返回null
        return null;
    }

    // 更新本地真实文件集合
    public static void UpdateLocalRes(string name,string md5,string size,string sourceName){
        // Updates made before InitLocal loads the table are dropped without notice.
        if(localResDict == null) {
            return;
        }
        if(localResDict.ContainsKey(name)){
            localResDict[name].md5 = md5;
            localResDict[name].size = size;
        }else{
            UpdateResInfo info = new UpdateResInfo(name,md5,size);
            info.sourceName = sourceName;
            localResDict.Add(info.name,info);
        }
    }
    //检查文件是否正确
    public static bool IsCorrect(string name)
        {
            // 本地是否存在该文件
            string localPath = m_FileURL+ name;
            if(!System.IO.File.Exists(localPath)){
                return false;
            }
            long length = Util.sizefile(localPath);
            UpdateResInfo lInfo = GetLocalRes(name);
            UpdateResInfo sInfo = GetServerRes(name);
            
            if(lInfo!=null && sInfo !=null){
                // Both entries must exist and match as strings, so a size of "1024" against
                // "1024.0" counts as different.
                return lInfo.md5 == sInfo.md5 && lInfo.size == sInfo.size;
            }
            if(lInfo ==null){
                Util.LogOnScreen("l==null"+name);
            }
            if(sInfo == null){
                Util.LogOnScreen("s==null"+name);
            }
            // md5文件中不存在该条目
            return false;
        }

        public static void GetLocalMd5(){
            DateTime st = DateTime.Now;
            if(localResDict == null) return ;
            // Rewrites each entry's size from the file on disk and leaves its md5 as it was.
            foreach(UpdateResInfo info in localResDict.Values){
                long length = Util.sizefile(m_FileURL+info.name);
                info.size = length.ToString();
            }
            Util.Log("GetLocalMd5:"+(DateTime.Now - st));
        }
        public static void SaveLocal(){
            // Nothing is saved if InitLocal never ran.
            if(localResDict !=null) {
                Util.LogOnScreen("保存files.txt");
                UpdateResInfo.SavePath(Util.DataPath+"files.txt",localResDict);
            }
        }
}
}
