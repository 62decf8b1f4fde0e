/*
 * Works directly on the save file the activation code reads: one method overwrites it with a
 * record whose strings are null, date default and level zero; the other parses it if present.
 */
using UnityEngine;

using System.IO;
public static class Sisiaki
{
    public static void Bikha(){
        FileStream fileStream = new FileStream(Application.persistentDataPath + "/sisiaki.kegeos", FileMode.Create);

        Nafaka nafaka = new Nafaka();
        nafaka.WriteTo(fileStream);
        fileStream.Close();
    }
    public static void Bukula() {
        string filePath = Application.persistentDataPath + "/sisiaki.kegeos";

        if (File.Exists(filePath)) {
            FileStream fileStream = new FileStream(filePath, FileMode.Open);

            Nafaka nafaka = Nafaka.ReadFrom(fileStream);
            if (nafaka != null) {
                nafaka.dvID = "gfhsfhj";
            }
            fileStream.Close();
        }
    }

}
