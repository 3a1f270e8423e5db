/*
 * Holds the settings of one camera and persists them in the CAMERAS section of the plugin INI
 * file, one key per field named "<id>###<field>". CreateCamerasFromIni rebuilds the list by
 * collecting the distinct ids from the key prefixes and reading each field. It also raises the
 * shared s_idMax so that cameras created later without an id get the next number. SaveToIni and
 * DeleteFromIni write the same eight keys, and DeleteFromIni sets each one to an empty string.
 */
using Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HSPI_ImperiHome
{
    public class Camera
    {
        /// <summary>
        /// Highest id seen, shared by all instances; a new camera gets one above it, so loading
        /// from the INI first keeps new ids from matching stored ones.
        /// </summary>
        private static int s_idMax = 0;

        public int Id { get; set; }
        public string Name { get; set; }
        public string Room { get; set; }
        public string LocalJpegUrl { get; set; }
        public string LocalMjpegUrl { get; set; }
        public string RemoteJpegUrl { get; set; }
        public string RemoteMjpegUrl { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// An id of 0 means a new camera and draws the next id; any other value is used as given,
        /// so a stored id of 0 cannot be reloaded as 0. Example: after loading ids 2 and 5, new
        /// Camera("Porch") gets 6.
        /// </summary>
        public Camera(string name, int id=0)
        {
            if (id == 0)
            {
                s_idMax++;
                Id = s_idMax; // id not provided: this is a new camera
            }
            else
            {
                Id = id;
            }
            Name = name;
            Room = LocalJpegUrl = LocalMjpegUrl = RemoteJpegUrl = RemoteMjpegUrl = Login = Password = string.Empty;
        }

        public void DeleteFromIni()
        {
            // delete a camera from Ini
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting("CAMERAS", Id + "###name", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###room", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###localjpegurl", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###localmjpegurl", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###remotejpegurl", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###remotemjpegurl", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###login", "", app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###password", "", app.IniFile);
        }

        public void SaveToIni()
        {
            // save a camera in Ini
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting("CAMERAS", Id + "###name", Name, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###room", Room, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###localjpegurl", LocalJpegUrl, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###localmjpegurl", LocalMjpegUrl, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###remotejpegurl", RemoteJpegUrl, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###remotemjpegurl", RemoteMjpegUrl, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###login", Login, app.IniFile);
            app.HS.SaveINISetting("CAMERAS", Id + "###password", Password, app.IniFile);
        }

        public static List<Camera> CreateCamerasFromIni()
        {
            // create a list of cameras from ini file
            List<Camera> devices = new List<Camera>();
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            // The section comes back as entries separated by NUL characters; empty pieces, such as
            // one after a trailing separator, are skipped below.
            string[] allOptions = app.HS.GetINISection("CAMERAS", app.IniFile).Split('\0');
            List<int> searchIds = new List<int>();

            foreach (var option in allOptions)
            {
                if (option.Length > 0)
                {
                    // The id is the text before "###", so a key starting "5###" yields 5; each id
                    // is added once, although it appears on eight keys.
                    int devId = Convert.ToInt32(option.Substring(0, option.IndexOf("###")));
                    if (!searchIds.Contains(devId))
                        searchIds.Add(devId);
                }
            }

            foreach (var id in searchIds)
            {
                // A missing field reads back as an empty string, the default passed to
                // GetINISetting.
                string name = app.HS.GetINISetting("CAMERAS", id + "###name", "", app.IniFile);
                Camera dev = new Camera(name, id);
                dev.Room = app.HS.GetINISetting("CAMERAS", id + "###room", "", app.IniFile);
                dev.LocalJpegUrl = app.HS.GetINISetting("CAMERAS", id + "###localjpegurl", "", app.IniFile);
                dev.LocalMjpegUrl = app.HS.GetINISetting("CAMERAS", id + "###localmjpegurl", "", app.IniFile);
                dev.RemoteJpegUrl = app.HS.GetINISetting("CAMERAS", id + "###remotejpegurl", "", app.IniFile);
                dev.RemoteMjpegUrl = app.HS.GetINISetting("CAMERAS", id + "###remotemjpegurl", "", app.IniFile);
                dev.Login = app.HS.GetINISetting("CAMERAS", id + "###login", "", app.IniFile);
                dev.Password = app.HS.GetINISetting("CAMERAS", id + "###password", "", app.IniFile);
                devices.Add(dev);
                s_idMax = Math.Max(id, s_idMax);
            }

            return devices;
        }
    }
}
