/*
 * Finds the folders where a set of media and 3D applications keep caches, temporary files, logs,
 * previews and backups, and measures how much space a folder takes. Each lookup method appends
 * fixed folder names to the user's roaming or local application data, documents or public
 * documents folder. It keeps only the folders that exist and returns them without duplicates.
 * GetAllProSoftwareCachePaths runs every lookup in turn and keeps only the labels that found
 * something. CalculateDirectorySize is called separately on any returned path. No state is shared
 * between calls; each one reads the file system and registry afresh, so the results reflect the
 * moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// 专业软件缓存清理服务
    /// 支持DaVinci Resolve、Avid Media Composer、Blender、Autodesk Maya、3ds Max、Cinema 4D、Arnold、Redshift、Octane等
    /// </summary>
    public class ProSoftwareCacheService
    {
        /// <summary>
        /// 获取DaVinci Resolve缓存路径
        /// </summary>
        public static List<string> GetDaVinciResolveCachePaths()
        {
            // The list fills in the order the checks below run. If something throws part way, the
            // catch keeps the entries already added, so a failure returns a partial list rather
            // than nothing.
            var paths = new List<string>();
            
            // One try block covers the registry read and every folder check. An exception from
            // opening the key below, such as a security exception, skips all later checks, and the
            // method then returns an empty list.
            try
            {
                // 尝试从注册表获取安装路径
                string installPath = null;
                // OpenSubKey returns null when the key is missing. The null-conditional read turns
                // that into a null string instead of an exception, and the using block is fine
                // with a null handle.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Blackmagic Design\DaVinci Resolve"))
                {
                    installPath = key?.GetValue("InstallDir") as string;
                }
                
                // DaVinci Resolve 主要缓存目录
                string cachePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Blackmagic Design\DaVinci Resolve\Support\Resolve Disk Database"
                );
                // Directory.Exists returns false instead of throwing when a folder is missing or
                // cannot be queried. An application that is not present therefore just adds
                // nothing.
                if (Directory.Exists(cachePath))
                {
                    paths.Add(cachePath);
                }
                
                // Gallery缓存 (缩略图)
                string galleryCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Blackmagic Design\DaVinci Resolve\Support\Thumbnails"
                );
                // This check and the one above use the roaming application data folder, and the
                // next two use the local one. Moving a check from one group to the other changes
                // which profile folder is searched.
                if (Directory.Exists(galleryCache))
                {
                    paths.Add(galleryCache);
                }
                
                // 编辑缓存 (代理文件)
                string editCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Blackmagic Design\DaVinci Resolve\CacheClip"
                );
                if (Directory.Exists(editCache))
                {
                    paths.Add(editCache);
                }
                
                // GPU缓存
                string gpuCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Blackmagic Design\DaVinci Resolve\GPUCache"
                );
                if (Directory.Exists(gpuCache))
                {
                    paths.Add(gpuCache);
                }
                
                // Fusion缓存
                string fusionCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Blackmagic Design\DaVinci Resolve\Fusion\Cache"
                );
                if (Directory.Exists(fusionCache))
                {
                    paths.Add(fusionCache);
                }
                
                // 代理文件缓存
                string proxyCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    @"Blackmagic Design\DaVinci Resolve\CacheClip"
                );
                // This uses the same relative folder as the edit cache above, but under the
                // documents folder. When both exist, both paths are returned, because the strings
                // differ.
                if (Directory.Exists(proxyCache))
                {
                    paths.Add(proxyCache);
                }
            }
            catch (Exception ex)
            {
                // Only the message reaches debug output and the exception is not rethrown. A
                // caller cannot tell a failed lookup from one that found nothing.
                Debug.WriteLine($"[ProSoftware] 获取DaVinci Resolve缓存路径失败: {ex.Message}");
            }
            
            // Distinct uses the default case-sensitive string comparison, so "C:\A" and "c:\a"
            // would both stay. It removes only identical strings.
            return paths.Distinct().ToList();
        }
        
        /// <summary>
        /// 获取Media Composer缓存路径
        /// </summary>
        public static List<string> GetMediaComposerCachePaths()
        {
            // Same pattern as the lookup above: every path is checked for existence inside one
            // try, and whatever was added before a failure is returned.
            var paths = new List<string>();

            try
            {
                // 从注册表获取安装路径
                string installPath = null;
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Avid\Avid Media Composer"))
                {
                    installPath = key?.GetValue("AVIDMC_INSTALL_PATH") as string;
                }

                // 媒体缓存目录 (MXF文件)
                string mediaCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    @"Avid Media Files\MXF"
                );
                // Only the direct subfolders of the MXF folder are looked at, and only those whose
                // name starts with "1" are kept. For subfolders "1", "12" and "Avid MediaFiles",
                // the first two are added and the third is not. The single-string StartsWith used
                // here compares with the current culture.
                if (Directory.Exists(mediaCache))
                {
                    // 获取所有MXF缓存子目录
                    var mxfDirs = Directory.GetDirectories(mediaCache)
                        .Where(d => Path.GetFileName(d).StartsWith("1")); // MXF缓存通常以1开头
                    // AddRange adds the matching subfolders, not the MXF folder itself. Files
                    // lying directly inside MXF are never covered by this result.
                    paths.AddRange(mxfDirs);
                }

                // OMFI缓存
                string omfiCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    @"Avid Media Files\Omfi MediaFiles"
                );
                if (Directory.Exists(omfiCache))
                {
                    paths.Add(omfiCache);
                }

                // 渲染缓存
                string renderCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    @"Avid Media Files\MXF\Avid MediaFiles\Render"
                );
                // This folder lies under the MXF folder, but inside a child whose name does not
                // start with "1". The filter above never picks it up, so it needs its own check.
                if (Directory.Exists(renderCache))
                {
                    paths.Add(renderCache);
                }

                // 项目缓存 (Attic文件夹)
                string projectCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    @"Avid Projects"
                );
                if (Directory.Exists(projectCache))
                {
                    // 查找所有项目的Attic文件夹
                    var projectDirs = Directory.GetDirectories(projectCache);
                    // The search goes one level deep: for each direct child of the projects
                    // folder, only its Attic folder is added, and deeper folders are not visited.
                    // GetDirectories above has no guard of its own, so failing to list the
                    // projects folder ends the whole lookup through the catch.
                    foreach (var projDir in projectDirs)
                    {
                        var atticPath = Path.Combine(projDir, "Attic");
                        if (Directory.Exists(atticPath))
                        {
                            paths.Add(atticPath);
                        }
                    }
                }

                // 临时文件缓存
                string tempCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Avid\Cache"
                );
                // This is the only local application data folder in this lookup; every other
                // location here is under public documents.
                if (Directory.Exists(tempCache))
                {
                    paths.Add(tempCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Media Composer缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }
        
        /// <summary>
        /// 获取Blender缓存路径
        /// </summary>
        public static List<string> GetBlenderCachePaths()
        {
            // No registry key is read in this lookup. All candidates are folder locations checked
            // for existence.
            var paths = new List<string>();
            
            try
            {
                // 临时文件目录
                string tempDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Temp\blender"
                );
                // The temp folder here is built from the local application data folder plus
                // "Temp", not from the process's temp path. A TEMP variable pointing elsewhere is
                // not followed.
                if (Directory.Exists(tempDir))
                {
                    paths.Add(tempDir);
                }
                
                // Blender配置目录下的缓存
                string configDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Blender Foundation\Blender"
                );
                if (Directory.Exists(configDir))
                {
                    // 获取所有版本的缓存目录
                    var versionDirs = Directory.GetDirectories(configDir);
                    // Every subfolder is treated as a version folder, whatever its name. Any
                    // subfolder that happens to contain cache or temp gets included.
                    foreach (var versionDir in versionDirs)
                    {
                        var cachePath = Path.Combine(versionDir, "cache");
                        if (Directory.Exists(cachePath))
                        {
                            paths.Add(cachePath);
                        }
                        
                        var tempPath = Path.Combine(versionDir, "temp");
                        if (Directory.Exists(tempPath))
                        {
                            paths.Add(tempPath);
                        }
                        
                        // 缩略图缓存
                        var thumbPath = Path.Combine(versionDir, "cache", "previews");
                        // The previews and shaders folders sit inside the cache folder checked
                        // above, so the result can hold a parent and its children together.
                        // Distinct removes only identical strings, not nested folders, which
                        // matters to callers who add up sizes across the list.
                        if (Directory.Exists(thumbPath))
                        {
                            paths.Add(thumbPath);
                        }
                        
                        // 着色器缓存
                        var shaderPath = Path.Combine(versionDir, "cache", "shaders");
                        if (Directory.Exists(shaderPath))
                        {
                            paths.Add(shaderPath);
                        }
                    }
                }
                
                // 渲染缓存 (Cycles等)
                string renderCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"blender\cycles"
                );
                // This folder name is lowercase and sits directly under local application data,
                // apart from the versioned configuration folders above.
                if (Directory.Exists(renderCache))
                {
                    paths.Add(renderCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Blender缓存路径失败: {ex.Message}");
            }
            
            return paths.Distinct().ToList();
        }
        
        /// <summary>
        /// 获取Autodesk Maya缓存路径
        /// </summary>
        public static List<string> GetMayaCachePaths()
        {
            // Same collect-and-check pattern, with a registry pass first that only writes to debug
            // output.
            var paths = new List<string>();

            try
            {
                // 从注册表获取Maya安装路径
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\Maya"))
                {
                    // The key lives under the current user hive. When it is absent, the version
                    // loop is skipped and the folder checks still run.
                    if (key != null)
                    {
                        // GetSubKeyNames lists only direct child keys. Each one is opened and
                        // disposed before the next.
                        foreach (var version in key.GetSubKeyNames())
                        {
                            using (var versionKey = key.OpenSubKey(version))
                            {
                                // The null-conditional keeps a subkey that is gone by the time it
                                // is opened from throwing. The value read is passed only to the
                                // debug output on the next line.
                                var installPath = versionKey?.GetValue("MAYA_INSTALL_LOCATION") as string;
                                Debug.WriteLine($"[ProSoftware] Maya {version} 安装路径: {installPath}");
                            }
                        }
                    }
                }

                // Maya缓存目录
                string mayaCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    @"maya"
                );
                if (Directory.Exists(mayaCache))
                {
                    // 获取所有版本的缓存目录
                    var versionDirs = Directory.GetDirectories(mayaCache);
                    // Every child of the documents folder is probed as a version folder. The four
                    // names below are checked on their own, so any mix of them can be added for
                    // one version.
                    foreach (var versionDir in versionDirs)
                    {
                        var cachePath = Path.Combine(versionDir, "cache");
                        if (Directory.Exists(cachePath))
                        {
                            paths.Add(cachePath);
                        }

                        var tempPath = Path.Combine(versionDir, "temp");
                        if (Directory.Exists(tempPath))
                        {
                            paths.Add(tempPath);
                        }

                        // 自动保存缓存
                        var autoSavePath = Path.Combine(versionDir, "autosave");
                        if (Directory.Exists(autoSavePath))
                        {
                            paths.Add(autoSavePath);
                        }

                        // 场景缓存
                        var sceneCache = Path.Combine(versionDir, "bifrost");
                        if (Directory.Exists(sceneCache))
                        {
                            paths.Add(sceneCache);
                        }
                    }
                }

                // MtoA (Arnold for Maya) 缓存
                string mtoaCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"solidangle\mtoa"
                );
                // GetArnoldCachePaths returns this exact path too. In the combined dictionary, the
                // same folder can appear under two labels.
                if (Directory.Exists(mtoaCache))
                {
                    paths.Add(mtoaCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Maya缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取Autodesk 3ds Max缓存路径
        /// </summary>
        public static List<string> GetMaxCachePaths()
        {
            // Same pattern as the lookup above, reading a different current-user key.
            var paths = new List<string>();

            try
            {
                // 从注册表获取3ds Max安装路径
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\3dsMax"))
                {
                    if (key != null)
                    {
                        // Each subkey name is used only in the debug line; folders are found by
                        // the fixed names below, not by version.
                        foreach (var version in key.GetSubKeyNames())
                        {
                            using (var versionKey = key.OpenSubKey(version))
                            {
                                var installPath = versionKey?.GetValue("Installdir") as string;
                                Debug.WriteLine($"[ProSoftware] 3ds Max {version} 安装路径: {installPath}");
                            }
                        }
                    }
                }

                // 3ds Max缓存目录
                string maxCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    @"3dsMax"
                );
                // The four subfolders below are checked only when the base folder exists. They sit
                // directly under it, with no version level between.
                if (Directory.Exists(maxCache))
                {
                    // 自动备份目录
                    var autoBackPath = Path.Combine(maxCache, "autoback");
                    if (Directory.Exists(autoBackPath))
                    {
                        paths.Add(autoBackPath);
                    }

                    // 导出缓存
                    var exportPath = Path.Combine(maxCache, "export");
                    if (Directory.Exists(exportPath))
                    {
                        paths.Add(exportPath);
                    }

                    // 预览缩略图
                    var previewPath = Path.Combine(maxCache, "previews");
                    if (Directory.Exists(previewPath))
                    {
                        paths.Add(previewPath);
                    }

                    // 渲染预设缓存
                    var renderPath = Path.Combine(maxCache, "renderpresets");
                    if (Directory.Exists(renderPath))
                    {
                        paths.Add(renderPath);
                    }
                }

                // 3ds Max临时缓存
                string tempMaxCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Autodesk\3dsMax\ParticleFlow"
                );
                if (Directory.Exists(tempMaxCache))
                {
                    paths.Add(tempMaxCache);
                }

                // Vray缓存 (如果安装了Vray)
                string vrayCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Chaos Group\vray_cache"
                );
                // This folder sits outside the application's own folders and is added whenever it
                // exists, whatever else is installed.
                if (Directory.Exists(vrayCache))
                {
                    paths.Add(vrayCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取3ds Max缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取Cinema 4D缓存路径
        /// </summary>
        public static List<string> GetCinema4DCachePaths()
        {
            var paths = new List<string>();

            try
            {
                // 从注册表获取C4D安装路径
                string installPath = null;
                // Unlike the two lookups above, this reads the local machine hive.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MAXON\Cinema 4D"))
                {
                    if (key != null)
                    {
                        // installPath is assigned on each pass, so after the loop it holds the
                        // value from the last subkey listed.
                        foreach (var version in key.GetSubKeyNames())
                        {
                            using (var versionKey = key.OpenSubKey(version))
                            {
                                installPath = versionKey?.GetValue("InstallPath") as string;
                                Debug.WriteLine($"[ProSoftware] Cinema 4D {version} 安装路径: {installPath}");
                            }
                        }
                    }
                }

                // C4D用户配置目录下的缓存
                string c4dConfig = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"MAXON"
                );
                if (Directory.Exists(c4dConfig))
                {
                    // 获取所有版本的缓存目录
                    var versionDirs = Directory.GetDirectories(c4dConfig);
                    // As in the other versioned lookups, every child of the base folder is probed,
                    // whatever its name, for cache, temp and ipr subfolders.
                    foreach (var versionDir in versionDirs)
                    {
                        var cachePath = Path.Combine(versionDir, "cache");
                        if (Directory.Exists(cachePath))
                        {
                            paths.Add(cachePath);
                        }

                        var tempPath = Path.Combine(versionDir, "temp");
                        if (Directory.Exists(tempPath))
                        {
                            paths.Add(tempPath);
                        }

                        // 渲染缓存
                        var iprCache = Path.Combine(versionDir, "ipr");
                        if (Directory.Exists(iprCache))
                        {
                            paths.Add(iprCache);
                        }
                    }
                }

                // Cinema 4D渲染缓存
                string renderCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"MAXON\cache"
                );
                if (Directory.Exists(renderCache))
                {
                    paths.Add(renderCache);
                }

                // Redshift渲染器缓存 (C4D常用渲染器)
                string redshiftCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Redshift\Cache"
                );
                // GetRedshiftCachePaths returns this same path, so the combined result can list it
                // under two labels.
                if (Directory.Exists(redshiftCache))
                {
                    paths.Add(redshiftCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Cinema 4D缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取Arnold渲染器缓存路径
        /// </summary>
        public static List<string> GetArnoldCachePaths()
        {
            // No registry key is read. Every path is a fixed location that is checked for
            // existence.
            var paths = new List<string>();

            try
            {
                // Arnold for Maya (MtoA)
                string mtoaCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"solidangle\mtoa"
                );
                // This path matches the one GetMayaCachePaths adds, so both labels in the combined
                // result can point at it.
                if (Directory.Exists(mtoaCache))
                {
                    paths.Add(mtoaCache);
                }

                // Arnold for 3ds Max (MAXtoA)
                string maxArnoldCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"solidangle\MAXtoA"
                );
                if (Directory.Exists(maxArnoldCache))
                {
                    paths.Add(maxArnoldCache);
                }

                // Arnold for Cinema 4D (C4DtoA)
                string c4dArnoldCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"solidangle\C4DtoA"
                );
                if (Directory.Exists(c4dArnoldCache))
                {
                    paths.Add(c4dArnoldCache);
                }

                // Arnold渲染缓存
                string arnoldCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Temp\arnold"
                );
                // Like the other Temp-based paths in this class, this is local application data
                // plus "Temp", not the process temp path.
                if (Directory.Exists(arnoldCache))
                {
                    paths.Add(arnoldCache);
                }

                // Arnold shader缓存
                string shaderCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"solidangle\shaders"
                );
                // This one uses roaming application data while the four above use the local
                // folder, so it follows the roaming profile.
                if (Directory.Exists(shaderCache))
                {
                    paths.Add(shaderCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Arnold缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取Redshift渲染器缓存路径
        /// </summary>
        public static List<string> GetRedshiftCachePaths()
        {
            var paths = new List<string>();

            try
            {
                // 从注册表获取Redshift安装路径
                string installPath = null;
                // A single named value is read straight from the key, with no loop over version
                // subkeys.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Redshift"))
                {
                    installPath = key?.GetValue("InstallPath") as string;
                    // When the key or value is missing, the interpolation prints an empty value
                    // rather than throwing.
                    Debug.WriteLine($"[ProSoftware] Redshift 安装路径: {installPath}");
                }

                // Redshift缓存目录
                string redshiftCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Redshift\Cache"
                );
                // The same path is also produced by GetCinema4DCachePaths.
                if (Directory.Exists(redshiftCache))
                {
                    paths.Add(redshiftCache);
                }

                // Redshift代理缓存
                string proxyCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Redshift\ProxyCache"
                );
                if (Directory.Exists(proxyCache))
                {
                    paths.Add(proxyCache);
                }

                // Redshift日志
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Redshift\Log"
                );
                // Log folders count as removable here along with caches, so the result includes
                // data that is not strictly cache.
                if (Directory.Exists(logPath))
                {
                    paths.Add(logPath);
                }

                // Redshift临时文件
                string tempCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Temp\Redshift"
                );
                if (Directory.Exists(tempCache))
                {
                    paths.Add(tempCache);
                }

                // 用户配置目录下的缓存
                string userConfigDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Redshift"
                );
                // The parent folder is never added itself; it only gates the check for its Cache
                // child.
                if (Directory.Exists(userConfigDir))
                {
                    var cacheDir = Path.Combine(userConfigDir, "Cache");
                    if (Directory.Exists(cacheDir))
                    {
                        paths.Add(cacheDir);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Redshift缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取Octane渲染器缓存路径
        /// </summary>
        public static List<string> GetOctaneCachePaths()
        {
            var paths = new List<string>();

            try
            {
                // 从注册表获取Octane安装路径
                string installPath = null;
                // Same single-value registry read as the lookup above, logged and then left behind
                // by the folder checks.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OTOY\Octane"))
                {
                    installPath = key?.GetValue("InstallPath") as string;
                    Debug.WriteLine($"[ProSoftware] Octane 安装路径: {installPath}");
                }

                // Octane缓存目录
                string octaneCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"OTOY\Octane\Cache"
                );
                if (Directory.Exists(octaneCache))
                {
                    paths.Add(octaneCache);
                }

                // Octane内核缓存
                string kernelCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"OTOY\Octane\Kernels"
                );
                // Kernel caches are included alongside the general cache, logs and temp files, so
                // all of them show up as candidates.
                if (Directory.Exists(kernelCache))
                {
                    paths.Add(kernelCache);
                }

                // Octane日志
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"OTOY\Octane\Logs"
                );
                if (Directory.Exists(logPath))
                {
                    paths.Add(logPath);
                }

                // Octane临时文件
                string tempCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Temp\Octane"
                );
                if (Directory.Exists(tempCache))
                {
                    paths.Add(tempCache);
                }

                // 用户配置目录下的材质缓存
                string materialCache = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"OTOY\Octane\Materials\Cache"
                );
                // This is the only roaming application data location in this lookup.
                if (Directory.Exists(materialCache))
                {
                    paths.Add(materialCache);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ProSoftware] 获取Octane缓存路径失败: {ex.Message}");
            }

            return paths.Distinct().ToList();
        }

        /// <summary>
        /// 获取所有专业软件缓存路径
        /// </summary>
        public static Dictionary<string, List<string>> GetAllProSoftwareCachePaths()
        {
            // Each lookup runs once, in the listed order, while the initializer builds the
            // dictionary. Every lookup catches its own exceptions, so one failing application does
            // not stop the others. The labels must stay distinct, because the initializer calls
            // Add and a repeated key would throw ArgumentException.
            var allPaths = new Dictionary<string, List<string>>
            {
                { "DaVinci Resolve", GetDaVinciResolveCachePaths() },
                { "Media Composer", GetMediaComposerCachePaths() },
                { "Blender", GetBlenderCachePaths() },
                { "Autodesk Maya", GetMayaCachePaths() },
                { "Autodesk 3ds Max", GetMaxCachePaths() },
                { "Cinema 4D", GetCinema4DCachePaths() },
                { "Arnold Renderer", GetArnoldCachePaths() },
                { "Redshift Renderer", GetRedshiftCachePaths() },
                { "Octane Renderer", GetOctaneCachePaths() }
            };

            // Labels whose lookup found nothing are dropped. If only two lookups return folders,
            // the result has two entries, and with none it is an empty dictionary, not null. The
            // values are the same list objects the lookups returned.
            return allPaths.Where(kvp => kvp.Value.Count > 0)
                          .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// 计算目录大小
        /// </summary>
        public static long CalculateDirectorySize(string path)
        {
            // Directory.Exists also returns false for a null, empty or malformed path, so those
            // return 0 without reaching the try.
            if (!Directory.Exists(path))
                return 0;
                
            try
            {
                var dir = new DirectoryInfo(path);
                // Sizes are summed as long. For example, a 1,024-byte file in the folder and a
                // 3,072-byte file in a subfolder give 4,096.
                long size = 0;
                
                // GetFiles builds the full file list before the sum starts. Subfolders that cannot
                // be read are skipped, so the total covers what could be read; hidden and system
                // files count too.
                foreach (var file in dir.GetFiles("*", new System.IO.EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = 0 }))
                {
                    // If reading one file's length fails, only that file is left out and the sum
                    // goes on.
                    try
                    {
                        size += file.Length;
                    }
                    catch { }
                }
                
                // The total is the sum of the reported file lengths. This can differ from the
                // space the files actually take on disk.
                return size;
            }
            catch (Exception ex)
            {
                // The file list is built before summing starts, so an exception from that listing
                // arrives before any bytes are added.
                Debug.WriteLine($"[ProSoftware] 计算目录大小失败 {path}: {ex.Message}");
                // A result of 0 can mean the folder is empty, missing, or could not be read.
                return 0;
            }
        }
    }
}
