/// <summary>
/// Wrapper so save text is stored as one serializable object.
/// </summary>
[System.Serializable]
public class FileDataX {
    public string file_data;

    public FileDataX(string new_file_data) {
        file_data = new_file_data;
    }
}
