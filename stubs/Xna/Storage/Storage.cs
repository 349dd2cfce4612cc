// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Storage StorageDevice and StorageContainer (headless:
// a container is a folder of the user's personal folder; written from the game's calls).
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The device picked by Guide.BeginShowStorageDeviceSelector: the user's personal folder.
    /// </summary>
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>Opens (and creates) the container of the given name for this game.</summary>
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(titleName);
        }
    }

    /// <summary>
    /// A folder for the game's saves: personal folder/SavedGames/program name/container name.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string name)
        {
            Assembly program = Assembly.GetEntryAssembly();
            string game = program != null ? program.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            // DoNotVerify: a personal folder that does not exist yet is created below, not replaced by "".
            string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal,
                Environment.SpecialFolderOption.DoNotVerify);
            Path = System.IO.Path.Combine(personal, "SavedGames", game, name);
            Directory.CreateDirectory(Path);
        }

        /// <summary>The container's folder.</summary>
        public string Path { get; private set; }

        /// <summary>Closes the container; the files are already written.</summary>
        public void Dispose()
        {
        }
    }
}
