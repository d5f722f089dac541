// Stand-in for Microsoft.Xna.Framework.Storage.StorageDevice (XNA storage), working on real files:
// the device is the folder named by the SAVE_DIR setting.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string root;

        private StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        /// <summary>No selector is shown: the one device is chosen at once.</summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return CompletedResult.Start(SelectDevice, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return CompletedResult.End<StorageDevice>(result);
        }

        /// <summary>A container is the sub-folder named by displayName.</summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return CompletedResult.Start(() => new StorageContainer(Directory.CreateDirectory(Path.Combine(root, displayName)).FullName), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return CompletedResult.End<StorageContainer>(result);
        }

        private static object SelectDevice()
        {
            string root = Environment.GetEnvironmentVariable("SAVE_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames");
            }
            return new StorageDevice(Directory.CreateDirectory(root).FullName);
        }
    }
}
