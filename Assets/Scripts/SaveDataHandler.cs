/// <summary>
/// Persists one string per named slot to a binary file under Unity's persistent data path and reads
/// it back. save wraps the string in a FileDataX and serializes it. When the slot is one of file_0
/// to file_3, save also copies the string into a static SaveFile field. load reverses the process
/// and its return value reports whether the file existed. Both build the same path from the slot
/// name, so anything written by save is found by load under that name.
/// </summary>
public class SaveDataHandler : UnityEngine.MonoBehaviour {
    public void initialize() {
    }

    private void OnDestroy() {
    }

    public void save(string dataToSave, string filename) {
        // For filename "file_2" this is persistentDataPath + "/file_2_save.dat"; load builds the
        // identical path.
        string path = UnityEngine.Application.persistentDataPath + "/" + filename + "_save.dat";
        System.IO.FileStream fileStream;
        if (System.IO.File.Exists(path)) {
            fileStream = System.IO.File.OpenWrite(path);
        } else {
            fileStream = System.IO.File.Create(path);
        }
        // Only these four names mirror the string into SaveFile; any other name is written to disk
        // alone.
        if (filename == "file_0") {
            SaveFile.file_0_string_data = dataToSave;
        } else if (filename == "file_1") {
            SaveFile.file_1_string_data = dataToSave;
        } else if (filename == "file_2") {
            SaveFile.file_2_string_data = dataToSave;
        } else if (filename == "file_3") {
            SaveFile.file_3_string_data = dataToSave;
        }
        FileDataX fileDataX = new FileDataX(dataToSave);
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        binaryFormatter.Serialize(fileStream, fileDataX);
        fileStream.Close();
    }

    /// <summary>
    /// Returns false and leaves outputData unchanged when the file is missing; on success
    /// outputData receives the stored string and true is returned.
    /// </summary>
    public bool load(ref string outputData, string filename) {
        string path = UnityEngine.Application.persistentDataPath + "/" + filename + "_save.dat";
        System.IO.FileStream fileStream;
        if (System.IO.File.Exists(path)) {
            fileStream = System.IO.File.OpenRead(path);
        } else {
            return false;
        }
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        // The binder limits deserialization to FileDataX; any other type name in the stream throws
        // a SerializationException.
        binaryFormatter.Binder = new FileDataXBinder();
        FileDataX fileDataX = (FileDataX)binaryFormatter.Deserialize(fileStream);
        fileStream.Close();
        outputData = fileDataX.file_data;
        return true;
    }

    private sealed class FileDataXBinder : System.Runtime.Serialization.SerializationBinder {
        public override System.Type BindToType(string assemblyName, string typeName) {
            // Matches on the full type name only; the assembly name is not checked.
            if (typeName == typeof(FileDataX).FullName) {
                return typeof(FileDataX);
            }
            throw new System.Runtime.Serialization.SerializationException("Unexpected type in save file: " + typeName);
        }
    }
}
