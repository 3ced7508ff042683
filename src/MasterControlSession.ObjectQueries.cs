/*
 * Read-only queries over the session's flat object list _objList, each picking entries by their
 * type byte and, for child kinds, by one uid field that links them to an owner. The field matched
 * differs by kind: parent_p_uid for cameras, channels and device alarm inputs, parent_l_uid for
 * email receivers, CCs, users and camera alarm links, and uid itself for schedule lines and email
 * cameras. Alarm-input lookups under a camera take two steps: they find link entries under the
 * camera, then collect alarm-input entries whose uid equals each link's uid. Video and codec
 * lookups match a camera's channels against _videoInfoList by uid. _thisLock is taken in
 * GetAllDevices and around the channel search in GetCodecType.
 */
using System.Collections.Generic;
using System.Linq;
using TelvoDex.Structs;
using TelvoDex.Enumerations;

namespace TelvoDex
{
    sealed partial class MasterControlSession : ControlSession
    {
        /// <summary>
        /// Gathers the four device kinds into one list built while _thisLock is held, so the caller
        /// iterates a separate list while the entries themselves stay shared with _objList.
        /// </summary>
        public List<VNP_BASE_UNIT> GetAllDevices()  // uid
        {
            lock (_thisLock)
            {
                return _objList.Where(
                        obj => (obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NIW || 
                        obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_DVR || 
                        obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER || 
                        obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_IPDOME)).ToList();
            }
        }        

        public List<VNP_BASE_UNIT> GetAllCameras()  // uid
        {
            // FindAll builds a new list and yields an empty one, not null, when nothing matches,
            // as do the other list queries here.
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA);
        }

        public List<VNP_BASE_UNIT> GetAllCameras(uint deviceID)  // device/uid
        {
            // Cameras belong to a device through parent_p_uid.
            return _objList.Where(obj => obj.parent_p_uid == deviceID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).ToList();
        }  

        public List<VNP_BASE_UNIT> GetAllVideos(uint cameraID)  // camera/uid
        {
            // Channels are matched to their camera through parent_p_uid, the same link
            // GetVideoInfo and GetCodecType use.
            return _objList.FindAll(obj => obj.parent_p_uid == cameraID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL);
        }

        public VNP_BASE_UNIT GetNtpServer()
        {
            // Find gives the first NTP entry in list order, or null when there is none.
            return _objList.Find(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NTP);
        }

        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint deviceID) //device/uid
        {
            // This overload links alarm inputs to a device through parent_p_uid, unlike the camera
            // overloads below.
            return _objList.FindAll(obj => obj.parent_p_uid == deviceID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN);
        }

        public List<uint> GetAllAuthCamera(uint userGroupUID)
        {
            try
            {
                // Any exception from the lookup, such as an unknown group uid, is swallowed, so
                // the caller gets the empty list below instead.
                return authCamera[userGroupUID];
            }
            catch
            {
            }
            return new List<uint>();
        }

        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint cameraID, byte type)  // type = 5/38/39  //parent_l_uid
        {          
            // Step one: link entries of the given type hang under the camera through parent_l_uid.
            List<VNP_BASE_UNIT> cameraAlarmList = _objList.FindAll(obj => obj.parent_l_uid == cameraID && obj.type == type);
            List<VNP_BASE_UNIT> alarmList = new List<VNP_BASE_UNIT>();
            foreach (VNP_BASE_UNIT cameraAlarm in cameraAlarmList)
            {
                // Step two: a link shares its uid with the alarm input it points to, so links with
                // uids 12 and 15 under camera 7 give the alarm-input entries with uid 12 and 15.
                // Two links with the same uid add that input twice.
                alarmList.AddRange(_objList.FindAll(obj => obj.uid == cameraAlarm.uid && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN));
            }
            return alarmList;
        }

        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint cameraID, uint emailID, byte type)  // type = 5/38/39  //parent_l_uid
        {
            //email_uid filter
            List<VNP_EMAIL_CAMERA_ALARM> cameraAlarmList = new List<VNP_EMAIL_CAMERA_ALARM>();
            foreach (VNP_BASE_UNIT obj in _objList)
            {
                if (obj.parent_l_uid == cameraID && obj.type == type)
                {
                    // An entry with the right type byte but another class is skipped here, because
                    // it carries no email_uid to test.
                    VNP_EMAIL_CAMERA_ALARM cameraAlarm = obj as VNP_EMAIL_CAMERA_ALARM;
                    if (cameraAlarm != null)
                    {
                        cameraAlarmList.Add(cameraAlarm);
                    }
                }
            }

            List<VNP_BASE_UNIT> alarmList = new List<VNP_BASE_UNIT>();
            foreach (VNP_EMAIL_CAMERA_ALARM cameraAlarm in cameraAlarmList)
            {
                // Only links owned by the given email pass, so the same camera can report
                // different alarm inputs per email.
                if (cameraAlarm.email_uid == emailID)
                {
                    alarmList.AddRange(_objList.FindAll(obj => obj.uid == cameraAlarm.uid && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN));
                }
            }
            return alarmList;
        }

        public List<VNP_BASE_UNIT> GetAllAlarmOuts()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_OUT);
        }

        public List<VNP_BASE_UNIT> GetAllLayouts()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_LAYOUT);
        }

        public List<VNP_BASE_UNIT> GetAllSchedules()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE);
        }

        public List<VNP_BASE_UNIT> GetAllScheduleLines(uint scheduleID)  // scheduleID
        {
            // Schedule lines carry their schedule's id in uid, not in a parent field, so many
            // entries can share one uid.
            return _objList.FindAll(obj => obj.uid == scheduleID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_LINE);
        }

        public List<VNP_BASE_UNIT> GetAllScheduleRemoteBackupLines(uint scheduleID) // backupScheduleID
        {
            return _objList.FindAll(obj => obj.uid == scheduleID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_LINE);
        }

        public List<VNP_BASE_UNIT> GetAllHolidays()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_HOLIDAY);
        }

        public List<VNP_BASE_UNIT> GetAllEmails()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL);
        }

        public List<VNP_BASE_UNIT> GetAllEmailReceivers(uint emailID)  // emailID
        {
            return _objList.Where(obj => obj.parent_l_uid == emailID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_RECEIVER).ToList();
        }

        public List<VNP_BASE_UNIT> GetAllEmailCCs(uint emailID)  // emailID
        {
            return _objList.FindAll(obj => obj.parent_l_uid == emailID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CC);
        }

        public List<VNP_BASE_UNIT> GetAllEmailCameras(uint emailID)  // emailID
        {
            // Email cameras are keyed by uid equal to the email id, like schedule lines.
            return _objList.FindAll(obj => obj.uid == emailID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA);
        }

        public List<VNP_BASE_UNIT> GetAllEmailCameraAlrams(uint emailID)  // emailID
        {
            // Here links are found through parent_l_uid, whereas the email overload of
            // GetAllAlarmIns filters on email_uid.
            return _objList.FindAll(obj => obj.parent_l_uid == emailID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM);
        }       

        public List<VNP_BASE_UNIT> GetAllBackupCommon()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_COMMON);
        }

        public List<VNP_BASE_UNIT> GetAllBackupSchedules()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_SCHEDULE);
        }

        public List<VNP_BASE_UNIT> GetAllBackupRemotes()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_REMOTE);
        }

        public List<VNP_BASE_UNIT> GetAllUserGroups()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP);
        }

        public List<VNP_BASE_UNIT> GetAllUsers(uint userGroupID)  // userGroupID
        {
            return _objList.FindAll(obj => obj.parent_l_uid == userGroupID && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER);
        }

        public List<VNP_BASE_UNIT> GetAllDiskInfos()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DISK_INFO);
        }

        public List<VNP_BASE_UNIT> GetAllIpFilters()  // uid
        {
            return _objList.FindAll(obj => obj.type == 56);
        }

        public List<VNP_BASE_UNIT> GetAllDeviceSps()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_REG_DEVICE_SP);
        }

        public List<VNP_BASE_UNIT> GetAllVendors()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_REG_VENDOR);
        }

        public List<VNP_BASE_UNIT> GetAllEventSounds()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EVENT_SOUND);
        }

        public List<VNP_BASE_UNIT> GetAllEventSoundFiles()  // uid
        {
            return _objList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EVENT_SOUND_FILE);
        }

        public VNP_VIDEO_INFO GetVideoInfo(uint cameraID, VideoSource source)
        {
            // The as cast yields null both for an unknown uid and for an entry that is not a
            // camera.
            VNP_CAMERA camera = GetObject(cameraID) as VNP_CAMERA;
            if (camera == null)
            {
                return null;
            }
            // Each handled case sets this value, and an unrecognised source returns null, so the
            // camera's own source byte always decides the match below.
            byte videoSource;
            // Chooses which of the camera's three source bytes the channel must match.
            switch (source)
            {
                case VideoSource.Live:
                    videoSource = camera.live_video_source;
                    break;
                case VideoSource.Live2:
                    videoSource = camera.live_video_source2;
                    break;
                case VideoSource.Record:
                    videoSource = camera.record_video_source;
                    break;
                default:
                    return null;
            }

            if (camera != null)
            {
                List<VNP_BASE_UNIT> videos = _objList.FindAll(obj => obj.parent_p_uid == camera.uid && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL);
                // Every channel entry of this camera must be a VNP_VIDEO, since the foreach casts
                // each one and throws otherwise.
                foreach (VNP_VIDEO video in videos)
                {
                    // The channel whose oid byte at index 8 equals the chosen source is the one
                    // sought. Example: live_video_source 2 picks the channel with oid[8] == 2.
                    if (video.oid[8] == videoSource)
                    {
                        // A matching channel with no stored info is passed over and the search
                        // goes on, so the first matching channel that has info wins.
                        VideoInfo videoInfo = _videoInfoList.Find(item => item.VideoID == video.uid);
                        if (videoInfo != null)
                        {
                            return videoInfo.Data;
                        }
                    }
                }
            }
            return null;
        }

        public List<VNP_CODEC_INFO> GetCodecType(uint cameraUid)
        {  
            //check codec type
            VNP_CAMERA camera = GetObject(cameraUid) as VNP_CAMERA;
            // A missing or non-camera uid gives an empty list, not null.
            List<VNP_CODEC_INFO> codecInfoList = new List<VNP_CODEC_INFO>();
            if (camera != null)
            {
                List<VNP_BASE_UNIT> videos;
                lock (_thisLock)
                {                    
                    // Only the search runs under the lock; the list it returns is new, so the loop
                    // below reads it outside the lock.
                    videos = _objList.FindAll(obj => obj.parent_p_uid == camera.uid && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL);
                }

                VideoInfo videoInfo;
                for (int i = 0; i < videos.Count; i++)
                {
                    // Channels with no info or with null Data add nothing, so the result can be
                    // shorter than the channel count and follows channel order in _objList.
                    videoInfo = _videoInfoList.Find(item => item.VideoID == videos[i].uid);

                    if (videoInfo != null && videoInfo.Data != null)
                    {
                        codecInfoList.Add(videoInfo.Data.sCodecInfo);
                    }
                }
            }   
        	return codecInfoList;
	    }
    }
}
