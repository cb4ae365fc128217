using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ICallisto;

namespace callisto
{
    /// <summary>
    /// One loaded plugin: its folder name and its instance.
    /// </summary>
    class CallistoPlugin
    {
        public string Name;
        public IPlugin Plugin;
    }

    /// <summary>
    /// Loads plugins from their folders under Plugins and keeps the loaded ones.
    /// </summary>
    class CallistoPluginManager
    {
        /// <summary>
        /// The plugin whose callback is running; plugin custom data is kept under its name.
        /// </summary>
        public static string CurrentPlugin = string.Empty;

        private List<CallistoPlugin> plugins = new List<CallistoPlugin>();

        public CallistoPlugin[] GetPlugins
        {
            get { lock (this.plugins) return this.plugins.ToArray(); }
        }

        /// <summary>
        /// Loads Plugins\name\name.dll, creates its IPlugin, hands it a host and tells it it is
        /// loaded. The bytes are loaded rather than the file, so a reload picks up a new build.
        /// False on any failure, and then the plugin is not kept.
        /// </summary>
        public bool LoadPlugin(PluginListboxItem item)
        {
            string before = CurrentPlugin;

            try
            {
                Assembly assembly = Assembly.Load(File.ReadAllBytes(item.path + "\\" + item.plugin_name + ".dll"));
                Type type = Array.Find(assembly.GetExportedTypes(), x => typeof(IPlugin).IsAssignableFrom(x) && !x.IsAbstract);
                CallistoPlugin plugin = new CallistoPlugin { Name = item.plugin_name, Plugin = (IPlugin)Activator.CreateInstance(type) };

                CurrentPlugin = plugin.Name;
                plugin.Plugin.Host = new CallistoPluginHost(plugin.Name);
                plugin.Plugin.OnPluginLoaded();

                lock (this.plugins)
                    this.plugins.Add(plugin);

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                CurrentPlugin = before;
            }
        }

        /// <summary>
        /// Takes the plugin out of the event list first, then tells it it is killed and drops the
        /// custom data it kept on users.
        /// </summary>
        public void KillPlugin(PluginListboxItem item)
        {
            CallistoPlugin plugin;

            lock (this.plugins)
            {
                plugin = this.plugins.Find(x => x.Name == item.plugin_name);

                if (plugin == null)
                    return;

                this.plugins.Remove(plugin);
            }

            string before = CurrentPlugin;
            CurrentPlugin = plugin.Name;

            try
            {
                plugin.Plugin.OnPluginKilled();
            }
            catch (Exception e)
            {
                ServerEvents.OnError(plugin, e);
            }

            CurrentPlugin = before;

            foreach (UserObject u in UserPool.Pool)
                u.custom_data_manager.DeleteData(plugin.Name);

            foreach (WebUser u in WebPool.Pool)
                u.custom_data_manager.DeleteData(plugin.Name);

            foreach (LinkedUserObject u in CallistoServer.Linker.linked_users.ToArray())
                u.custom_data_manager.DeleteData(plugin.Name);
        }

        public void OnServerStarted()
        {
            string before = CurrentPlugin;

            foreach (CallistoPlugin p in this.GetPlugins)
            {
                CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnServerStarted();
                }
                catch (Exception e)
                {
                    ServerEvents.OnError(p, e);
                }
            }

            CurrentPlugin = before;
        }

        public void OnServerStopped()
        {
            string before = CurrentPlugin;

            foreach (CallistoPlugin p in this.GetPlugins)
            {
                CurrentPlugin = p.Name;

                try
                {
                    p.Plugin.OnServerStopped();
                }
                catch (Exception e)
                {
                    ServerEvents.OnError(p, e);
                }
            }

            CurrentPlugin = before;
        }
    }
}
