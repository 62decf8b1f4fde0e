/*
 * Holds a player record and round-trips it through a binary stream; WriteTo and ReadFrom must
 * handle the fields in the same order, and each string carries a presence flag so null survives
 * the trip.
 */
using System.IO;
using System;

[Serializable]
public class Nafaka {
    public string dvID { get; set; }
    public string playerEmail { get; set; }
    public string isAuth { get; set; }
    public DateTime lastPlayed { get; set; }
    public int gameLevel { get; set; }

    public void WriteTo(Stream stream) {
        BinaryWriter writer = new BinaryWriter(stream);
        WriteText(writer, dvID);
        WriteText(writer, playerEmail);
        WriteText(writer, isAuth);
        writer.Write(lastPlayed.ToBinary());
        writer.Write(gameLevel);
        writer.Flush();
    }

    public static Nafaka ReadFrom(Stream stream) {
        try {
            BinaryReader reader = new BinaryReader(stream);
            Nafaka nafaka = new Nafaka();
            nafaka.dvID = ReadText(reader);
            nafaka.playerEmail = ReadText(reader);
            nafaka.isAuth = ReadText(reader);
            nafaka.lastPlayed = DateTime.FromBinary(reader.ReadInt64());
            nafaka.gameLevel = reader.ReadInt32();
            return nafaka;
        }
        catch (Exception) {
            // Any read failure, such as an empty or truncated file, yields null instead of a
            // partial record.
            return null;
        }
    }

    static void WriteText(BinaryWriter writer, string value) {
        // A leading bool tells ReadText whether a string follows, so null writes just a false
        // byte.
        writer.Write(value != null);
        if (value != null) {
            writer.Write(value);
        }
    }

    static string ReadText(BinaryReader reader) {
        return reader.ReadBoolean() ? reader.ReadString() : null;
    }
}
