/*
 * Stores a player profile as XML in persistentDataPath under <id>.pro, together with a hash over
 * the fields, so read rejects a file whose fields no longer match that hash. read loads a profile
 * and sets GlobalCfg.activeProfile. write saves a profile by number. savegame saves over the
 * active profile, hashing the values returned by Gameplay's uporedi_vrati checks.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using SYSALIN;

namespace SYSALIN {
    public class ProfileData
    {
        public ProfileData() {
            nick = "Guest";
	        level = 1;
	        score = 0;
	        health = 100;
        }

        public string nick {get; set;}
    
        public string email {get; set;}
    
        public string pass {get; set;}
    
        public int level {get; set;}
    
        public int score {get; set;}
    
        public int health {get; set;}
    
        public string hash {get; set;}
    
        public bool read(string nick_idx) {
	        if (File.Exists(Application.persistentDataPath+Path.DirectorySeparatorChar+nick_idx+".pro"))
	        {
		        XmlSerializer serializer = new XmlSerializer(typeof(ProfileData));
		        FileStream stream = new FileStream(Application.persistentDataPath+Path.DirectorySeparatorChar+nick_idx+".pro", FileMode.Open);
		        // activeProfile is set as soon as the file exists. It stays set even if parsing or
		        // the hash check then fails.
		        GlobalCfg.activeProfile = nick_idx;
		        ProfileData pd;
		        try
		        {
			        pd = serializer.Deserialize(stream) as ProfileData;
		        }
		        catch (System.InvalidOperationException)
		        {
			        // A corrupt or cut-off file is no valid profile; the file is let go so it can
			        // be written again.
			        stream.Close();
			        return false;
		        }
		        nick = pd.nick;
		        email = pd.email;
		        pass = pd.pass;
		        level = pd.level;
		        score = pd.score;
		        health = pd.health;
                hash = pd.hash;
                stream.Close();
                // The hash is recomputed from the loaded fields and compared with the stored one.
                // On a mismatch the fields stay loaded but false is returned.
                if (!check())
		        {
			        return false;
		        }
		        return true;
	        }
	        else
	        {
		        GlobalCfg.activeProfile = "0";
		        return false;
	        }
	        
        }
        
        public void write(int nick_idx) {
	        XmlSerializer serializer = new XmlSerializer (typeof(ProfileData));
            // FileMode.Create truncates an existing file. rehash runs before Serialize so the
            // written hash matches the written fields.
            FileStream stream = new FileStream(Application.persistentDataPath + Path.DirectorySeparatorChar + nick_idx + ".pro", FileMode.Create);
            rehash();
	        serializer.Serialize (stream, this);
	        stream.Close();
        }
        
        public void savegame() {
	        XmlSerializer serializer = new XmlSerializer (typeof(ProfileData));
            FileStream stream = new FileStream(Application.persistentDataPath + Path.DirectorySeparatorChar + GlobalCfg.activeProfile + ".pro", FileMode.Create);
            rehash_savegame();
	        serializer.Serialize (stream, this);
	        stream.Close();
        }
        
        public void rehash() {
	        hash = MD5.md5(nick+email+pass+level+score+health+"SALT_PLACEHOLDER");
        }
        
        public void rehash_savegame() {
	        // This hashes what uporedi_vrati returns rather than the raw fields. If any check
	        // fails, the hash covers a different number than the one serialized, and check rejects
	        // the file on the next read.
	        hash = MD5.md5(nick+email+pass+Gameplay.pl.uporedi_vrati(level).ToString()+Gameplay.ps.uporedi_vrati(score).ToString()+Gameplay.ph.uporedi_vrati(health).ToString()+"SALT_PLACEHOLDER");
        }
        public bool check() {
	        return (MD5.md5(nick+email+pass+level+score+health+"SALT_PLACEHOLDER")==hash);
        }
    }
}
