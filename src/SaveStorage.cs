/*
 * Opens one storage container when constructed and passes file checks, opens, creates and deletes
 * straight to it until Close disposes it. The constructor blocks until the asynchronous open
 * finishes, so constructing it waits on the save device. ContainerName only keeps the given name;
 * the container opened is picked by GameContext.SaveTitle.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

public sealed class SaveStorage
{  
    private StorageContainer _storageContainer;

    public String ContainerName = String.Empty;

    public SaveStorage(String saveGameName)
    {
        IAsyncResult result = GameContext.Instance.SaveDevice.
            BeginOpenContainer(GameContext.SaveTitle, null, null);
        // Blocks the calling thread until the open completes, so EndOpenContainer has a finished
        // result to return.
        result.AsyncWaitHandle.WaitOne();
        
        _storageContainer = GameContext.Instance.SaveDevice.EndOpenContainer(result);
        
        ContainerName = saveGameName;
    }

    public Boolean FileExists(String filePath)
    {
        return _storageContainer.FileExists(filePath);
    }

    public Stream OpenFile(String filepath, FileMode openMode) 
    {
        return _storageContainer.OpenFile(filepath, openMode);
    }

    public Stream CreateFile(String filepath)
    {        	
        return _storageContainer.CreateFile(filepath);
    }

    /// <summary>
    /// Only for small files
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="destinationPath"></param>
    public void CopyFile(string sourcePath, string destinationPath)
    {
        using System.IO.Stream sourceStream = _storageContainer.OpenFile(sourcePath, System.IO.FileMode.Open);
        System.IO.Stream destinationStream = _storageContainer.CreateFile(destinationPath);
        // Copies as text, one line at a time, so the whole file passes through a reader and writer
        // pair.
        using (System.IO.StreamWriter writerDestination = new System.IO.StreamWriter(destinationStream))
        {
            using (System.IO.StreamReader readerSource = new System.IO.StreamReader(sourceStream))
            {
                string line;
                // Read each line from the source file and write it to the destination.
                while ((line = readerSource.ReadLine()) != null)
                {
                    // WriteLine adds the writer's newline, so a source without a final line break
                    // gains one.
                    writerDestination.WriteLine(line);
                }
            }
        }
        sourceStream.Close();
        destinationStream.Close();
    }

    public void DeleteFile(String filepath)
    {
        _storageContainer.DeleteFile(filepath);
    }

    public void Close()
    {
        // Every other method uses this container, so Close must be the last call on the instance.
        _storageContainer.Dispose();
    }
}
