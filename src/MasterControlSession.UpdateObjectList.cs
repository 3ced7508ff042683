/*
 * Applies a batch of object change entries received by the master control session to the shared
 * local list _objList, and subType chooses how they are handled. Before any branch runs, cameras
 * in the batch take over the current_disk of their matching local entries. The camera, schedule,
 * remote backup schedule and e-mail branches then add, replace or remove a parent entry and
 * rebuild its child entries from the same batch. Each branch holds _thisLock, so an index returned
 * by GetObjectIndex stays valid while it is used. Holiday and any other subType go to the
 * two-argument UpdateObjectList overload, the only place videoInfoList is used.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using TelvoDex.Structs;
using TelvoDex.Enumerations;

namespace TelvoDex
{
    /// <summary>
    /// MasterControlSession 컨트롤 세션. 
    /// </summary>
    internal sealed partial class MasterControlSession : ControlSession
    {
        /// <summary>
        /// objList is the incoming batch, in which parent entries carry an event_type and their
        /// child entries sit beside them; the same objects (reference types, given the as casts)
        /// are put into _objList, while _objList itself is changed in place.
        /// </summary>
        private void UpdateObjectList(List<VNP_BASE_UNIT> objList, List<VideoInfo> videoInfoList, byte subType)
        {
            // This pass runs under its own lock before the switch, so incoming cameras keep the
            // current_disk of the local entry they will replace, whatever subType is.
            lock (_thisLock)
            {
                foreach (VNP_BASE_UNIT unit in objList)
                {
                    if (unit.type == (byte)ObjectTypeID.OBJTYPE_CAMERA)
                    {
                        // GetObjectIndex looks up the local entry by uid, type and sub_type; a
                        // negative result means the camera has no local entry yet, so it keeps the
                        // current_disk it arrived with.
                        int idx = this.GetObjectIndex(unit.uid, unit.type, unit.sub_type);
                        if (idx >= 0)
                        {
                            (unit as VNP_CAMERA).current_disk = (_objList[idx] as VNP_CAMERA).current_disk;
                        }
                    }
                }
            }

            // Each listed branch reads only batch entries of its own parent type, plus the
            // children tied to them, so other entries in the batch are ignored there.
            switch ((VNPE_SUB_COMMAND_ID)subType)
            {
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_EVENT:
                    // Only cameras with EVENT_UPDATE_OBJECT are applied below; cameras with add or
                    // delete events, or with no local entry, leave _objList unchanged.
                    List<VNP_BASE_UNIT> cameraUnits = objList.FindAll(obj => obj.type == (byte)ObjectTypeID.OBJTYPE_CAMERA);

                    lock (_thisLock)
                    {
                        foreach (VNP_BASE_UNIT camera in cameraUnits)
                        {
                            if (camera.event_type == (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT)
                            {
                                int idx = this.GetObjectIndex(camera.uid, camera.type, camera.sub_type);
                                if (idx >= 0)
                                {
                                    // The camera is replaced in place, then its channels are
                                    // rebuilt: every local OBJTYPE_CAMERA_CHANNEL whose
                                    // parent_l_uid is the camera's uid is dropped, and the batch
                                    // channels with that parent are appended. For example, camera
                                    // uid 5 with local channels A and B and batch channels B' and
                                    // C ends with B' and C at the end of _objList.
                                    _objList[idx] = camera;
                                    _objList.RemoveAll(obj => obj.parent_l_uid == camera.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_CAMERA_CHANNEL);
                                    List<VNP_BASE_UNIT> cameraVideoChannelList = objList.FindAll(obj => obj.parent_l_uid == camera.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_CAMERA_CHANNEL);
                                    _objList.AddRange(cameraVideoChannelList);
                                }    
                            }
                        }
                    }
                    break;

                case VNPE_SUB_COMMAND_ID.CMD_SUB_SCHEDULE:
                    // Schedule items share the schedule's uid rather than pointing to it through
                    // parent_l_uid, so the items below are matched by uid plus
                    // OBJTYPE_EVENT_SCHEDULE_ITEM.
                    List<VNP_BASE_UNIT> scheduleUnits = objList.FindAll(obj => obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE);

                    lock (_thisLock)
                    {
                        foreach (VNP_BASE_UNIT schedule in scheduleUnits)
                        {
                            if (schedule.event_type == (byte)VNPE_EVENT_TYPE.EVENT_ADD_OBJECT)
                            {
                                // Add appends without looking for an existing entry, so a schedule
                                // whose key is already local ends up listed twice, along with a
                                // second copy of its items.
                                _objList.Add(schedule);
                                List<VNP_BASE_UNIT> scheduleList = objList.FindAll(obj => obj.uid == schedule.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_ITEM);
                                _objList.AddRange(scheduleList);
                            }
                            else if (schedule.event_type == (byte)VNPE_EVENT_TYPE.EVENT_DELETE_OBJECT)
                            {
                                int idx = this.GetObjectIndex(schedule.uid, schedule.type, schedule.sub_type);
                                if (idx >= 0)
                                {
                                    // RemoveAt uses the index just found, so it has to run before
                                    // RemoveAll, which shifts the positions of later entries.
                                    _objList.RemoveAt(idx);
                                    _objList.RemoveAll(obj => obj.uid == schedule.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_ITEM);
                                }
                            }
                            else if (schedule.event_type == (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT)
                            {
                                int idx = this.GetObjectIndex(schedule.uid, schedule.type, schedule.sub_type);
                                if (idx >= 0)
                                {
                                    // The replaced parent has type OBJTYPE_EVENT_SCHEDULE, so the
                                    // RemoveAll that follows leaves it in place and only swaps the
                                    // old items for the batch items with the same uid.
                                    _objList[idx] = schedule;
                                    _objList.RemoveAll(obj => obj.uid == schedule.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_ITEM);
                                    List<VNP_BASE_UNIT> scheduleList = objList.FindAll(obj => obj.uid == schedule.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_ITEM);
                                    _objList.AddRange(scheduleList);
                                }
                            }
                        }
                    }
                    break;

                case VNPE_SUB_COMMAND_ID.CMD_SUB_SCHEDULE_REMOTE_BACKUP:
                    // Uses the same add, delete and update scheme as schedules, applied to remote
                    // backup schedules and their items; any other event type falls through the
                    // inner switch and changes nothing.
                    List<VNP_BASE_UNIT> scheduleRemoteBackupUnits = objList.FindAll(obj => obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_REMOTE_BACKUP);

                    lock (_thisLock)
                    {
                        foreach (VNP_BASE_UNIT scheduleRemoteBackup in scheduleRemoteBackupUnits)
                        {
                            switch ((VNPE_EVENT_TYPE)scheduleRemoteBackup.event_type)
                            {
                                case VNPE_EVENT_TYPE.EVENT_ADD_OBJECT:
                                    _objList.Add(scheduleRemoteBackup);
                                    List<VNP_BASE_UNIT> scheduleRemoteBackupList = objList.FindAll(obj => obj.uid == scheduleRemoteBackup.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_REMOTE_BACKUP_ITEM);
                                    _objList.AddRange(scheduleRemoteBackupList);
                                    break;

                                case VNPE_EVENT_TYPE.EVENT_DELETE_OBJECT:
                                    int idxDel = this.GetObjectIndex(scheduleRemoteBackup.uid, scheduleRemoteBackup.type, scheduleRemoteBackup.sub_type);
                                    if (idxDel >= 0)
                                    {
                                        // The index from GetObjectIndex is used before the
                                        // RemoveAll below shifts positions, as in the schedule
                                        // branch.
                                        _objList.RemoveAt(idxDel);
                                        _objList.RemoveAll(obj => obj.uid == scheduleRemoteBackup.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_REMOTE_BACKUP_ITEM);
                                    }
                                    break;

                                case VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT:
                                    int idxUpdate = this.GetObjectIndex(scheduleRemoteBackup.uid, scheduleRemoteBackup.type, scheduleRemoteBackup.sub_type);
                                    if (idxUpdate >= 0)
                                    {
                                        _objList[idxUpdate] = scheduleRemoteBackup;
                                        _objList.RemoveAll(obj => obj.uid == scheduleRemoteBackup.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_REMOTE_BACKUP_ITEM);
                                        List<VNP_BASE_UNIT> scheduleRemoteBackupItemList = objList.FindAll(obj => obj.uid == scheduleRemoteBackup.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EVENT_SCHEDULE_REMOTE_BACKUP_ITEM);
                                        _objList.AddRange(scheduleRemoteBackupItemList);
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                case VNPE_SUB_COMMAND_ID.CMD_SUB_EMAIL:
                    // E-mail entries form a tree: OBJTYPE_EMAIL_CAMERA entries share the e-mail's
                    // uid and name a camera by camera_uid, channel entries point at that
                    // camera_uid through parent_l_uid, and administrator and user entries point at
                    // the e-mail through parent_l_uid.
                    List<VNP_BASE_UNIT> emailUnits = objList.FindAll(obj => obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL);

                    lock (_thisLock)
                    {
                        foreach (VNP_BASE_UNIT email in emailUnits)
                        {
                            if (email.event_type == (byte)VNPE_EVENT_TYPE.EVENT_ADD_OBJECT)
                            {
                                // The entry comes with its camera, channel and recipient entries
                                // from the batch, gathered as the update below gathers them.
                                _objList.Add(email);
                                foreach (VNP_BASE_UNIT camera in objList.FindAll(obj => obj.uid == email.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA))
                                {
                                    // Channels are taken from the batch by camera_uid alone, so
                                    // every batch channel under that camera is added whichever
                                    // e-mail it is tagged with, and a camera listed twice adds its
                                    // channels twice.
                                    _objList.AddRange(objList.FindAll(obj => obj.parent_l_uid == (camera as VNP_EMAIL_CAMERA).camera_uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA_CHANNEL));
                                }
                                // By operator precedence the filter reads as (parent is the e-mail
                                // and type is administrator or user) or (uid is the e-mail and
                                // type is e-mail camera).
                                _objList.AddRange(objList.FindAll(obj => obj.parent_l_uid == email.uid && (obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_ADMINISTRATOR || obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_USER) || (obj.uid == email.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA)));
                            }
                            else if (email.event_type == (byte)VNPE_EVENT_TYPE.EVENT_DELETE_OBJECT)
                            {
                                int idxDel = this.GetObjectIndex(email.uid, email.type, email.sub_type);
                                if (idxDel >= 0)
                                {
                                    // The e-mail entry is removed first, at the index found above,
                                    // before the scans below change positions.
                                    _objList.RemoveAt(idxDel);

                                    // RemoveAll
                                    List<VNP_EMAIL_CAMERA> emailCameras = new List<VNP_EMAIL_CAMERA>();
                                    // Camera entries are gathered into a separate list first
                                    // because _objList cannot be changed while it is being
                                    // enumerated, and a removal inside this loop would throw.
                                    foreach (VNP_BASE_UNIT unit in _objList)
                                    {
                                        if (unit.uid == email.uid && unit.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA)
                                        {
                                            VNP_EMAIL_CAMERA emailCamera = unit as VNP_EMAIL_CAMERA;
                                            if (emailCamera != null)
                                            {
                                                emailCameras.Add(emailCamera);
                                            }
                                        }
                                    }

                                    // The camera_uid values must be copied out before the
                                    // RemoveAll further down deletes the e-mail camera entries
                                    // that hold them, because once those entries are gone the
                                    // channels can no longer be found.
                                    List<uint> cameraIDs = new List<uint>();
                                    foreach (VNP_EMAIL_CAMERA emailCamera in emailCameras)
                                    {
                                        cameraIDs.Add(emailCamera.camera_uid);
                                    }

                                    foreach (uint cameraID in cameraIDs)
                                    {
                                        // Channel entries are matched by camera_uid and by the
                                        // e-mail they belong to, so those of the same camera held
                                        // under another e-mail stay.
                                        _objList.RemoveAll(obj => obj.parent_l_uid == cameraID && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA_CHANNEL && (obj as VNP_EMAIL_CAMERA_ALARM).email_uid == email.uid);
                                    }

                                    // Removes the administrator, user and e-mail camera entries of
                                    // this e-mail, with the same precedence grouping as the filter
                                    // used when adding.
                                    _objList.RemoveAll(obj => obj.parent_l_uid == email.uid && (obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_ADMINISTRATOR || obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_USER) || (obj.uid == email.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA));
                                }
                            }
                            else if (email.event_type == (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT)
                            {
                                int idxUpdate = this.GetObjectIndex(email.uid, email.type, email.sub_type);
                                if (idxUpdate >= 0)
                                {
                                    // Update replaces the e-mail in place, clears its old children
                                    // with the same steps as delete, and then rebuilds them from
                                    // the batch.
                                    _objList[idxUpdate] = email;

                                    // RemoveAll
                                    List<VNP_EMAIL_CAMERA> emailCameras = new List<VNP_EMAIL_CAMERA>();
                                    foreach (VNP_BASE_UNIT unit in _objList)
                                    {
                                        if (unit.uid == email.uid && unit.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA)
                                        {
                                            VNP_EMAIL_CAMERA emailCamera = unit as VNP_EMAIL_CAMERA;
                                            if (emailCamera != null)
                                            {
                                                emailCameras.Add(emailCamera);
                                            }
                                        }
                                    }

                                    List<uint> cameraIDs = new List<uint>();
                                    foreach (VNP_EMAIL_CAMERA emailCamera in emailCameras)
                                    {
                                        cameraIDs.Add(emailCamera.camera_uid);
                                    }

                                    foreach (uint cameraID in cameraIDs)
                                    {
                                        _objList.RemoveAll(obj => obj.parent_l_uid == cameraID && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA_CHANNEL && (obj as VNP_EMAIL_CAMERA_ALARM).email_uid == email.uid);
                                    }

                                    _objList.RemoveAll(obj => obj.parent_l_uid == email.uid && (obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_ADMINISTRATOR || obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_USER) || (obj.uid == email.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA));

                                    emailCameras.Clear();
                                    // The new camera set comes from the batch and not from
                                    // _objList, so cameras dropped from the e-mail lose their
                                    // channels and newly listed cameras bring theirs.
                                    foreach (VNP_BASE_UNIT unit in objList)
                                    {
                                        if (unit.uid == email.uid && unit.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA)
                                        {
                                            VNP_EMAIL_CAMERA emailCamera = unit as VNP_EMAIL_CAMERA;
                                            if (emailCamera != null)
                                            {
                                                emailCameras.Add(emailCamera);
                                            }
                                        }
                                    }

                                    List<VNP_BASE_UNIT> emailCameraChannels = new List<VNP_BASE_UNIT>();
                                    foreach (VNP_EMAIL_CAMERA camera in emailCameras)
                                    {
                                        // As in the add branch, batch channels are matched by
                                        // camera_uid alone, without the email_uid check used on
                                        // removal.
                                        emailCameraChannels.AddRange(objList.FindAll(obj => obj.parent_l_uid == camera.camera_uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA_CHANNEL));
                                    }
                                    _objList.AddRange(emailCameraChannels);

                                    // AddRange
                                    List<VNP_BASE_UNIT> emailRelatedList = objList.FindAll(obj => obj.parent_l_uid == email.uid && (obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_ADMINISTRATOR || obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_MONITORING_USER) || (obj.uid == email.uid && obj.type == (byte)ObjectTypeID.OBJTYPE_EMAIL_CAMERA));
                                    // Channels are appended before the camera, administrator and
                                    // user entries, so the rebuilt children end up in that order
                                    // at the end of _objList.
                                    _objList.AddRange(emailRelatedList);
                                }
                            }
                        }
                    }
                    break;

                case VNPE_SUB_COMMAND_ID.CMD_SUB_HOLIDAY:
                default:
                    // Holiday changes and every sub command not listed above, unknown values
                    // included, go to the overload that also takes videoInfoList; the current_disk
                    // pass at the top has already run for them.
                    this.UpdateObjectList(objList, videoInfoList);
                    break;
            }
        }
    }
}
