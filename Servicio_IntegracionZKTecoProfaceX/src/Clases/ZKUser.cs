/*
 * Holds one person's data for a device: basic and extended info, biometric templates, a face photo
 * and flags for which credentials apply. The two constructors load the same data from the access
 * view or the presence view and differ only in the profile flag they set. The Delete and Update
 * methods turn this data into device commands, and each command takes a fresh id from the device.
 */
using BD;
using PAComun;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionZKTecoProfaceX.Clases
{
    #region ZKUser
    public class ZKUser
    {
        #region Properties
        public int IDPerson {get;set;}
        public string Pin {
            // Null while BasicInfo is unset, for example after the parameterless constructor.
            get { return BasicInfo?.Pin; }
        }
        public ZKBasicInfo BasicInfo { get; set; }
        public ZKExtendedInfo ExtendedInfo { get; set; }
        public bool UsePalm { get; set; } = false;
        public bool UseFace { get; set; } = false;
        public bool UsePassword { get; set; } = false;
        public ZKBioPhoto BioPhoto { get; set; }
        public List<ZKBioData> BioData { get; set; } = new List<ZKBioData>();
        public bool DeletePending { get; set; } = false;
        public bool HasAccessProfile { get; set; } = false;
        public bool HasPresenceProfile { get; set; } = false;
        public bool Exists { get; set; } = false;
        #endregion
        public ZKUser() { }
        public ZKUser(BDDataContext dc, VZK_ProfaceX_ACC_Persona info)
        {
            BasicInfo = new ZKBasicInfo(info);
            ExtendedInfo = new ZKExtendedInfo(info);
            // ToList runs the query first, so CreateBioData is applied in memory to the loaded
            // rows.
            BioData = dc.ZK_ProfaceX_Biometrics.Where(x => x.IDPersona == info.IDPersona).ToList().Select(x => ZKBioData.CreateBioData(x)).ToList();
            // Only the person's first face photo row is kept, and the value is null when there is
            // none.
            BioPhoto = dc.ZK_ProfaceX_Caras.Where(x => x.IDPersona == info.IDPersona)?.Select(x => new ZKBioPhoto(x)).FirstOrDefault();

            IDPerson = info.IDPersona;
            UseFace = info.UsaCara;
            UsePalm = info.UsaPalma;
            // A null password flag counts as false.
            UsePassword = info.UsaPassword.GetValueOrDefault();
            HasAccessProfile = true;
        }
        public ZKUser(BDDataContext dc, VZK_ProfaceX_PREA_Persona info)
        {
            BasicInfo = new ZKBasicInfo(info);
            ExtendedInfo = new ZKExtendedInfo(info);
            BioData = dc.ZK_ProfaceX_Biometrics.Where(x => x.IDPersona == info.IDPersona).ToList().Select(x => ZKBioData.CreateBioData(x)).ToList();
            BioPhoto = dc.ZK_ProfaceX_Caras.Where(x => x.IDPersona == info.IDPersona)?.Select(x => new ZKBioPhoto(x)).FirstOrDefault();

            IDPerson = info.IDPersona;
            UseFace = info.UsaCara;
            UsePalm = info.UsaPalma;
            UsePassword = info.UsaPassword.GetValueOrDefault();
            HasPresenceProfile = true;
        }

        /// <summary>
        /// Sends the face delete first and then an update for every palm template. Each message
        /// calls GetMessageID, so the ids follow the list order.
        /// </summary>
        public List<ZKMessageToSend> DeleteBioFace(ZKDevice dev)
        {
            List<ZKMessageToSend> retVal = new List<ZKMessageToSend>
            {
                new ZKMessageToSend(new ZKBioDataFace().DeleteMessage(dev.GetMessageID(), this.Pin))
            };
            var palmas = BioData.Where(x => x is ZKBioDataPalm);
            foreach (ZKBioData bd in palmas)
            {
                retVal.Add(new ZKMessageToSend(bd.UpdateMessage(dev.GetMessageID())));
            }

            return retVal;
        }
        /// <summary>
        /// Mirrors DeleteBioFace: the palm delete comes first, then updates for the face templates,
        /// then the photo when one exists.
        /// </summary>
        public List<ZKMessageToSend> DeleteBioPalm(ZKDevice dev)
        {
            List<ZKMessageToSend> retVal = new List<ZKMessageToSend>
            {
                new ZKMessageToSend(new ZKBioDataPalm().DeleteMessage(dev.GetMessageID(), this.Pin))
            };

            var caras = BioData.Where(x => x is ZKBioDataFace);
            foreach (ZKBioData bd in caras)
            {
                retVal.Add(new ZKMessageToSend(bd.UpdateMessage(dev.GetMessageID())));
            }

            if(BioPhoto != null)
            {
                retVal.Add(new ZKMessageToSend(BioPhoto.UpdateMessage(dev.GetMessageID())));
            }

            return retVal;
        }
        public List<ZKMessageToSend> UpdateBioFace(ZKDevice dev)
        {
            List<ZKMessageToSend> retVal = new List<ZKMessageToSend>();

            // With no photo the list is empty, because face templates are only sent together with
            // a photo.
            if (BioPhoto != null)
            {
                retVal.Add(new ZKMessageToSend(BioPhoto.UpdateMessage(dev.GetMessageID())));

                var caras = BioData.Where(x => x is ZKBioDataFace);
                foreach (ZKBioData bd in caras)
                {
                    retVal.Add(new ZKMessageToSend(bd.UpdateMessage(dev.GetMessageID())));
                }
            }

            return retVal;
        }
    }
    #endregion
}
