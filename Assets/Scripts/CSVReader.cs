using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads a CSV sheet stored as a Resources text asset. The first row holds the column names; each
/// later row becomes a dictionary from column name to cell text. A quoted cell may hold commas,
/// line breaks and doubled quotes (""), which stand for one quote. Blank lines are skipped, and a
/// row shorter than the header gets empty strings for its missing cells.
/// </summary>
public static class CSVReader
{
    public static List<Dictionary<string, string>> Read(string file)
    {
        var list = new List<Dictionary<string, string>>();
        TextAsset data = Resources.Load<TextAsset>(file);
        if (data == null)
        {
            Debug.LogError("CSVReader: no text asset at " + file);
            return list;
        }

        List<List<string>> rows = _SplitRows(data.text);
        if (rows.Count == 0)
        {
            return list;
        }

        List<string> header = rows[0];
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> cells = rows[i];
            var entry = new Dictionary<string, string>();
            for (int j = 0; j < header.Count; j++)
            {
                entry[header[j]] = j < cells.Count ? cells[j] : string.Empty;
            }
            list.Add(entry);
        }
        return list;
    }

    // Splits the whole text into rows of cells, honouring quotes across commas and line breaks.
    private static List<List<string>> _SplitRows(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool in_quotes = false;
        bool row_has_content = false;

        // A byte order mark at the start is not part of the first column name.
        int start = (text.Length > 0 && text[0] == '\uFEFF') ? 1 : 0;
        for (int i = start; i < text.Length; i++)
        {
            char c = text[i];
            if (in_quotes)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        in_quotes = false;
                    }
                }
                else
                {
                    cell.Append(c);
                }
                continue;
            }

            if (c == '"')
            {
                in_quotes = true;
                row_has_content = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Length = 0;
                row_has_content = true;
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                if (row_has_content || cell.Length > 0)
                {
                    row.Add(cell.ToString());
                    rows.Add(row);
                }
                row = new List<string>();
                cell.Length = 0;
                row_has_content = false;
            }
            else
            {
                cell.Append(c);
                row_has_content = true;
            }
        }
        if (row_has_content || cell.Length > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
