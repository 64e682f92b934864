using System;
using System.Collections.Generic;
using CarExchangeStorageLib;

namespace ML2Mini
{
    /// <summary>
    /// Base of every ECU handler: the type it was made for, the functions it offers, the protocol
    /// data it hands to the API and the read and write sequences it builds.
    /// </summary>
    public abstract class ECUHelper
    {
        public enum ECUType
        {
            GROUP_M_opE_17_9_7_op1,
            ME17_9_7_VAZ,
            ME17_9_7_UAZ_M_E3,
            ME17_9_7_UAZ_ME_E3,
            ME17_9_7_UAZ_M_ME_E4,
            ME17_9_71,
            M7_9_7,
            EMS3132,
            M7_9_8,
            GROUP_M74_op5_opCAN,
            M74_orCAN,
            M74_5,
            M74_5_CAN,
            M74_5_Repair,
            GROUP_M75,
            M75,
            M75_Repair,
            GROUP_Mikas12,
            Mikas12,
            Mikas12_Repair,
            GROUP_M86,
            M86_NoProtect,
            M86_Protect,
            M86_Protect_Repair,
            GROUP_Delphi,
            Delphi_MR140,
            Delphi_HV240,
            Delphi_MR140_Repair,
            Delphi_HV240_Repair
        }

        public enum ECUFunctions
        {
            Read,
            Write
        }

        protected ECUType ecuType;
        protected CarAPIUtilities.CarAPIUtilities api;

        public event EventHandler<ErrorEventArgs> OnError;

        protected ECUHelper(ECUType ecuType)
        {
            this.ecuType = ecuType;
        }

        public abstract ECUFunctions[] ecuFunctions { get; }

        public abstract string GetProtocolData();

        public virtual bool GenerateReadSequence(ref List<IExchangeStorage> storages, object fileName)
        {
            return false;
        }

        public virtual bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object fileName)
        {
            return false;
        }

        public virtual bool OnECUConnected(out string errormessage)
        {
            errormessage = null;
            return true;
        }

        /// <summary>
        /// Keeps the API and loads this handler's protocol data into it; false when the API does
        /// not take the data.
        /// </summary>
        public bool configureAPI(CarAPIUtilities.CarAPIUtilities api)
        {
            this.api = api;
            return api.protocolManager.LoadProtocol(GetProtocolData());
        }

        public void FireOnError(ErrorEventArgs args)
        {
            OnError?.Invoke(this, args);
        }

        /// <summary>
        /// Byte number index of value, 0 being the lowest.
        /// </summary>
        protected static byte GetByte(uint value, int index)
        {
            return (byte)(value >> (8 * index));
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
