/*
 * Converts objects to and from JSON text with JsonFx, optionally wrapped in AES encryption and
 * Base64, and reads or writes that text on disk. Loading decrypts first and then deserializes,
 * while saving serializes first and then encrypts. Encrypt and Decrypt share the static key and IV
 * that SetKey replaces, so data must be read back with the same pair it was written with. When
 * either cipher step returns null, the callers keep the unencrypted text and carry on.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using System.Security.Cryptography;
using JsonFx.Json;
using UnityEngine.SceneManagement;

public static class ResourceLoader
{
    // Placeholder key and IV; the real values are supplied by the project.
    static byte[] aesKey = new byte[32];
    /// <summary>
    /// Every Encrypt and Decrypt call reads these fields afresh, so a SetKey between saving and
    /// loading makes files encrypted earlier fail to decrypt.
    /// </summary>
    static byte[] aesIV = new byte[16];
    /// <summary>
    /// 读写加密的,因为json无特殊字符,已经使用某一个unicode编码保存了.故无需编解码.
    /// </summary>
    public static T LoadFromFile<T>(string pathFileName, bool encrypted = true)
    {
        // A missing file is not an error: it logs and returns default(T), which is null for
        // reference types.
        if (!File.Exists(pathFileName))
        {
            Debug.Log("no saveFile : " + pathFileName);
            return default(T);
        }

        StreamReader sr1 = new StreamReader(pathFileName);
        string s1 = sr1.ReadToEnd();
        if (encrypted)
        {
            // If the file text is not Base64 or does not decrypt, Decrypt returns null and s1
            // keeps the raw text, so a plain JSON file still loads with encrypted set.
            var ss = Decrypt(s1);
            if (ss != null)
                s1 = (string)ss;
        }
        try
        {
            // A parse failure closes the reader and returns default(T) instead of throwing.
            T ret = JsonReader.Deserialize<T>(s1);

            sr1.Close();
            return ret;
        }
        catch (Exception e)
        {
            sr1.Close();
            Debug.Log("json无法解析 " + pathFileName);
            return default(T);
        }

    }

    /// <summary>
    /// 读写加密的,因为json无特殊字符,已经使用某一个unicode编码保存了.故无需编解码.
    /// </summary>
    public static T FromJson<T>(string json, bool encrypted = false)
    {

        if (encrypted)
        {
            var ss = Decrypt(json);
            if (ss != null)
                json = (string)ss;
        }

        try
        {
            T ret = JsonReader.Deserialize<T>(json);
            return ret;
        }
        catch (Exception e)
        {
            Debug.Log("error json:\n" + json);
            return default(T);
        }


    }



    /// <summary>
    /// 读写加密的.
    /// </summary>
    public static void SaveToFile(object obj, string pathFileName, bool encrypted =true)
    {
        // The false argument truncates an existing file rather than appending, and Encoding.UTF8
        // writes a byte order mark that StreamReader detects and skips on load.
        StreamWriter sw = new StreamWriter(pathFileName, false, System.Text.Encoding.UTF8);
        var s1 = JsonWriter.Serialize(obj);
        if (encrypted)
        {
            // A null from Encrypt leaves s1 as plain JSON, which is then written as is.
            var ss = Encrypt(s1);
            if (ss != null)
                s1 = ss;
        }
        try
        {
            sw.Write(s1);       //写
            sw.Close();
        }
        catch (Exception e)
        {
            sw.Close();
            Debug.Log(e.ToString());
        }


    }


    /// <summary>
    /// 读写非加密的,如果文件是加密的会被解析出错.
    /// </summary>
    public static string ToJson(object obj, bool encrypted = false)
    {
        var s1 = JsonWriter.Serialize(obj);
        if (encrypted)
        {
            var ss = Encrypt(s1);
            if (ss != null)
                s1 = (string)ss;
        }
        return s1;
    }




    /// <summary>
    /// Forwards to FromJson with the same arguments and defaults; the three methods below forward
    /// in the same way to LoadFromFile, ToJson and SaveToFile.
    /// </summary>
    public static T ijiijijjijjijijjjjiiiiijiiiiijjiijjjjiiiijijiij<T>(string json, bool encrypted = false)
    {
        return FromJson<T>(json, encrypted);
    }

    public static T iijjiiijjiiijjijjijjjjiijijjjjijjiijijjjijiijii<T>(string pathFileName, bool encrypted = true)
    {
        return LoadFromFile<T>(pathFileName, encrypted);
    }

    public static string ijiiijjjjijjijiijjijjijjjiiiiijiiiijjjjjjijijjj(object obj, bool encrypted = false)
    {
        return ToJson(obj, encrypted);
    }

    public static void ijjijiijiiijijijiijjijjijiijijiiijjijjjijijiiij(object obj, string pathFileName, bool encrypted = true)
    {
        SaveToFile(obj, pathFileName, encrypted);
    }

    /// <summary>
    /// Keeps the caller's array references without copying or checking lengths, so a size the
    /// algorithm rejects makes CreateEncryptor or CreateDecryptor throw inside the try, and the
    /// call returns null.
    /// </summary>
    public static void SetKey(byte[] key, byte[] iv)
    {
        aesKey = key;
        aesIV = iv;
    }
    public static string Encrypt(string plainText)
    {
        byte[] bytes = null;
        try
        {
            bytes = System.Text.UTF8Encoding.UTF8.GetBytes(plainText);
        }
        catch
        {
            return null;
        }

        string result = null;
        // RijndaelManaged defaults to 128-bit blocks, CBC mode and PKCS7 padding, so the output is
        // always a whole number of 16-byte blocks.
        RijndaelManaged rijndael = new RijndaelManaged();
        try
        {
      	    using(MemoryStream stream = new MemoryStream())
            {
		        using(CryptoStream cryptoStream = new CryptoStream(
                stream,
                rijndael.CreateEncryptor(aesKey, aesIV), CryptoStreamMode.Write))
		        {
					cryptoStream.Write(bytes, 0, bytes.Length);
					// FlushFinalBlock writes the padded last block. For "{}", 2 bytes pad to one
					// 16-byte block, which Base64 turns into 24 characters.
					cryptoStream.FlushFinalBlock();
					
		            result = Convert.ToBase64String(stream.ToArray());
		        }
            }
        }
        catch
        {

        }

        rijndael.Clear();

        return result;
    }
    public static string Decrypt(string cipherText)
    {
        byte[] bytes = null;
        try
        {
            // Null or invalid Base64 returns null at once, and the callers then treat the input as
            // unencrypted.
            bytes = System.Convert.FromBase64String(cipherText);
        }
        catch
        {
            return null;
        }
        
        string result = null;
        RijndaelManaged rijndael = new RijndaelManaged();
        try
        {
		    using(MemoryStream outputStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(
                outputStream,
                rijndael.CreateDecryptor(aesKey, aesIV),
                CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // Padding is checked and removed here; a wrong key or damaged data usually
                    // fails this check, the exception is caught, and null is returned.
                    cryptoStream.FlushFinalBlock();

                    result = System.Text.Encoding.UTF8.GetString(outputStream.ToArray());
                }
            }
        }
        catch
        {
            
        }

        rijndael.Clear();

        return result;
    }
}
