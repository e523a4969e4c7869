/*
 * Keeps SaveData on disk as JSON, optionally encrypted with StringCipher, then gzip-compressed
 * into data.sav under Application.persistentDataPath. Awake loads it, or creates defaults and
 * writes them at once when nothing usable loads, so other managers can read m_SaveData afterwards.
 * OnApplicationQuit writes the current state back.
 */
using UnityEngine;
using System.IO;
using Ionic.Zlib;
using Singleton;

public class ManSave : Manager<ManSave> {

    public class SaveData {

        public PlayerProfile m_LastUsedProfile = null;
        public bool m_SoundsEnabled = true;
    }

    public SaveData m_SaveData;

	[SerializeField]
	private bool m_EncryptSaveData = false;
	protected string m_EncryptPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

    public PlayerProfile LastUsedProfile {

        get {

            // Returns null instead of throwing when no save data exists yet.
            return m_SaveData != null ? m_SaveData.m_LastUsedProfile : null;
        }
    }

    void Awake() {

        if ( !Load() || m_SaveData == null ) {

            m_SaveData = new SaveData();
            Save(true);
        }
    }

    public void Save(bool pushOnline = true) {

        string savePath = Application.persistentDataPath + "/data.sav";

		string saveData = m_SaveData.SerializeIntoJson();
		if( m_EncryptSaveData ) {
			saveData = StringCipher.Encrypt( saveData, m_EncryptPassword );
		}

        // File.Create overwrites any previous save.
        FileStream fs = File.Create(savePath);
        GZipStream gs = new GZipStream(fs, CompressionMode.Compress);

        // UTF-8, the encoding that Load's StreamReader reads.
        byte[] data = System.Text.Encoding.UTF8.GetBytes(saveData);

        gs.Write(data, 0, data.Length);
        // Closing the gzip stream first flushes its remaining compressed bytes and trailer before
        // the file is closed.
        gs.Close();
        fs.Close();
    }

    public bool Load() {

        string loadPath = Application.persistentDataPath + "/data.sav";

        if ( File.Exists(loadPath) ) {

            // A corrupt or truncated file counts as not loaded, so Awake writes defaults over it.
            try {

                using FileStream fs = File.Open(loadPath, FileMode.Open);
                using GZipStream gs = new GZipStream(fs, CompressionMode.Decompress);
                using StreamReader sr = new StreamReader(gs);
                string cont = sr.ReadToEnd();

				if( m_EncryptSaveData ) {
				
					try {

						// When decryption throws, cont keeps the text as read, so a plain save
						// still loads after encryption is turned on.
						cont = StringCipher.Decrypt(cont, m_EncryptPassword);
					}
					catch {

						Debug.Log("file wasn't encrypted, loading normally");
					}
				}

				// If deserialization yields null this still returns true, and Awake's null check
				// then replaces it with defaults.
				m_SaveData = cont.DeserializeJson<SaveData>();
				return true;
            }
            catch {

                return false;
            }
        }

		return false;
    }

    void OnApplicationQuit() {

        Save(false);
    }
}
