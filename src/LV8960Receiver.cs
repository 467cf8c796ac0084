/*
 * Runs acquisition for the 8960 module on a worker thread. Callers queue LVEmsCommand objects with
 * AddCommand8960; Process8960 sends the oldest one and, on a later pass, reads the reply that
 * command expects, turning it into samples or controller updates. Data replies are converted by
 * the LV8960Controller into seven floats, packed into 28 bytes and written to every registered
 * LVAcqDataBuffer of the matching type. InitModule8960 must run before Start so that acq8960 holds
 * a wired, simulated or virtual module, and Set8960Controller must be called before any reply is
 * read. Failed reads or writes go to CheckConnection8960, which reconnects while the failure is
 * younger than 10 seconds and afterwards sets errorType8960, while the queue and acq8960 are
 * shared between caller threads and the worker under thisLock.
 */
#region Using directives

using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;

using RaltaLia.GarmeTec.Acq.Resources.Translation;

#endregion

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Acquisition receiver for the 8960 module.
    /// </summary>
    public class LV8960Receiver
    {
        //----------------------------------------------------------
        // Member variables 
        //----------------------------------------------------------
        protected LVAcqDataVirtualBuffer virtualBuffer;

        /// <summary>
        /// Set by SetEndSweep and consumed by the next Transfer8960, which adds 4 to the first
        /// value of that one record and clears it again.
        /// </summary>
        private bool endSweep;

        /// <summary>
        /// Pending LVEmsCommand objects, oldest first; every change from AddCommand8960, from
        /// the sending branch of Process8960 and from the connection check happens under thisLock.
        /// </summary>
        private ArrayList commands8960 = new ArrayList();
        private object thisLock = new object();
        /// <summary>
        /// Filled from the wired module by InitModule8960; simulated and virtual modules leave it
        /// unchanged.
        /// </summary>
        private uint[] deviceId = new uint[3];

        /// <summary>
        /// Must be set through Set8960Controller before the worker reads a reply or reconnects,
        /// since those paths call it directly.
        /// </summary>
        private LV8960Controller _8960Controller;

        /// <summary>
        /// The module in use: GarmeTecPtsAcq when wired, GarmeTecPtsSimulator or GarmeTecPtsVirtual
        /// otherwise, or null when none is open; Reconnect8960 replaces it under thisLock.
        /// </summary>
        private GarmeTecPtsServer acq8960;
        private LVEmsGlobal.ACNetwork acNetwork;

        /// <summary>
        /// -1 means no wired module index, in which case InitModule8960 opens no hardware module.
        /// </summary>
        private int module8960Index = -1;

        /// <summary>
        /// Written by CheckConnection8960 from the reconnect result or from the timeout switch; a
        /// value of BOTH_ERROR_RETRY set from outside makes it open a fresh 10 second window.
        /// </summary>
        private LVEmsGlobal.ErrorType errorType8960;

        /// <summary>
        /// Length of the reply expected for the last command sent; while it is above zero the
        /// worker reads instead of sending, and every reply handler sets it back to 0.
        /// </summary>
        private int waiting8960Bytes;

        private string serialNumber = "";

        private bool acqOn;

        private Thread threadProcess8960;

        /// <summary>
        /// Tick count, in 100 ns units, at which the current failure window began; the worker
        /// resets it after each good reply and CheckConnection8960 compares it with the current
        /// time.
        /// </summary>
        private long init8960DeconnectionTime;
        /// <summary>
        /// Counts failed writes and failed reply reads; only Reset8960NbDeconnection clears it.
        /// </summary>
        private int nb8960Deconnection;

        private ModuleConnectionMode connectionMode;
        /// <summary>
        /// Once true, AddCommand8960 refuses every command.
        /// </summary>
        private bool ended;

        //----------------------------------------------------------
        // Constructors 
        //----------------------------------------------------------
        /// <summary>
        /// Constructor of LV8960Receiver
        /// </summary>
        public LV8960Receiver()
        {
            virtualBuffer = new LVAcqDataVirtualBuffer();
            // The thread is only created here; Start runs it, so the module can be set up with
            // InitModule8960 first.
            threadProcess8960 = new Thread(new ThreadStart(Process8960));
            threadProcess8960.Name = "ThreadAcq8960";
            commands8960.Clear();
        }
        
        public virtual void Dispose()
        {
            // Releases only the module; the worker thread and the command queue are left as they
            // are.
            if (acq8960 != null) 
            {
                acq8960.Dispose();
                acq8960 = null;
            }
        }


        //----------------------------------------------------------
        // Mutator methods
        //----------------------------------------------------------
        public bool Ended
        {
            set
            {
                ended = value;
            }
        }

        public bool AcqOn
        {
            get
            {
                return acqOn;
            }
        }

        public void Set8960Controller(LV8960Controller pc)
        {
            _8960Controller = pc;
        }
        
        public LVEmsGlobal.ACNetwork ACNetwork
        {
            get
            {
                return acNetwork;
            }
            set
            {
                acNetwork = value;
            }
        }

        public int Get8960NbDeconnection()
        {
            return nb8960Deconnection;
        }

        public void Reset8960DeconnectionTimer()
        {
            // Restarts the 10 second window within which CheckConnection8960 keeps trying to
            // reconnect.
            init8960DeconnectionTime = DateTime.Now.Ticks;
        }

        public void Reset8960NbDeconnection()
        {
            nb8960Deconnection = 0;
        }

        //----------------------------------------------------------
        // Other Methods
        //----------------------------------------------------------
        /// <summary>
        /// Add an Acquisition buffer
        /// </summary>
        /// <param name="acqBuffer">Input buffer</param>
        public void AddBuffer(LVAcqDataBuffer acqBuffer)
        {
            virtualBuffer.AddBuffer(acqBuffer);
        }

        /// <summary>
        /// Remove an Acquisition buffer
        /// </summary>
        /// <param name="acqBuffer">Input buffer</param>
        public void RemoveBuffer(LVAcqDataBuffer acqBuffer)
        {
            virtualBuffer.RemoveBuffer(acqBuffer);
        }

        /// <summary>
        /// Start the acquisition process
        /// </summary>
        public void Start()
        {
            acqOn = true;
            // A .NET thread cannot be started twice, so one that has finished is replaced by a new
            // one; a thread that is still running is left alone and simply sees acqOn set again.
            if (threadProcess8960.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                threadProcess8960.Start();
            }
            else if (threadProcess8960.ThreadState == System.Threading.ThreadState.Stopped)
            {
                threadProcess8960 = new Thread(new ThreadStart(Process8960));
                threadProcess8960.Start();
            }
        }

        /// <summary>
        /// Stop the acquisition process
        /// </summary>
        public void Stop()
        {
            // The worker exits only when acqOn is false and the queue is empty, so the wait below
            // lasts until queued commands are sent or cleared; CheckConnection8960 empties the
            // queue once acqOn is false.
            acqOn = false;

            while (threadProcess8960.IsAlive) ;
        }

        /// <summary>
        /// Returns false after Ended is set, or when ADD_PERSISTANT finds a queued command with the same name
        /// and bytes; every other path returns true.
        /// </summary>
        public bool AddCommand8960(LVEmsCommand cmd, LVEmsGlobal.PoolAdding poolAdding)
        {
            lock (thisLock)
            {
                if (!ended)
                {
                    // A poolAdding value with no case here adds nothing and still returns true.
                    switch (poolAdding)
                    {
                        case LVEmsGlobal.PoolAdding.ADD_PERSISTANT:   // Replace byte
                            {
                                // ADD_PERSISTANT mode skips exact duplicates, meaning the same name and
                                // bytes equal by IsEqual; a command with the same name and
                                // different bytes is still added.
                                for (int i = 0; i < commands8960.Count; i++)
                                {
                                    // IsEqual returns false when either array is null, so a
                                    // command with null bytes is never taken for a duplicate and
                                    // is always added.
                                    if (IsEqual(((LVEmsCommand)commands8960[i]).command, cmd.command) 
                                        && ((LVEmsCommand)commands8960[i]).name == cmd.name)
                                    {
                                        return false;
                                    }
                                }
                                commands8960.Add(cmd);
                                break;
                            }
                        case LVEmsGlobal.PoolAdding.KeepLatestOnly:    // Replace name
                            {
                                // KeepLatestOnly mode overwrites the bytes of the first queued command with
                                // this name, which keeps its place in the queue, and adds the
                                // command only when no such name is queued.
                                for (int i = 0; i < commands8960.Count; i++)
                                {
                                    if (((LVEmsCommand)commands8960[i]).name == cmd.name)
                                    {
                                        ((LVEmsCommand)commands8960[i]).command = cmd.command;
                                        return true;
                                    }
                                }
                                commands8960.Add(cmd);
                                break;
                            }
                        case LVEmsGlobal.PoolAdding.addNoChk:    // Add anyway
                            {
                                commands8960.Add(cmd);
                                break;
                            }
                    }
                    return true;
                }
                return false;
            }
        }

        public void GetFirmwareVersion(int model, ref int version)
        {
            version = 0;
            // Only a wired module has firmware to query; with no module, the simulator or the
            // virtual server the version stays 0.
            if (acq8960 is GarmeTecPtsAcq)
            {
                version = ((GarmeTecPtsAcq)acq8960).GetFirmwareVersion();
            }
        }

        public string GetModuleSerialNumber()
        {
            return serialNumber;
        }

        public void Get8960LangAndUnits(ref byte language, ref byte units, ref byte nScale)
        {
            // Only a wired module has a front panel to read; otherwise the arguments are left as
            // passed in.
            if (acq8960 is GarmeTecPtsAcq)
            {
                ((GarmeTecPtsAcq)acq8960).Read8960LangAndUnits();
                language = (byte)((GarmeTecPtsAcq)acq8960).Get8960Language();
                units = (byte)((GarmeTecPtsAcq)acq8960).Get8960Units();
                nScale = (byte)((GarmeTecPtsAcq)acq8960).Get8960nScale();
            }
        }

        public void SetSourceLoadSwitch(int state)
        {
            // Only the simulator has a source load switch to set; for any other module, or none,
            // the call does nothing.
            if (acq8960 != null && acq8960.GetType() == typeof(GarmeTecPtsSimulator))
            {
                ((GarmeTecPtsSimulator)acq8960).InitSourceLoadSwitch(state);
            }
        }

        public void SetEndSweep(bool state)
        {
            endSweep = state;
        }

        public int Module8960Index
        {
            get
            {
                return module8960Index;
            }
            set
            {
                module8960Index = value;
            }
        }

        public LVEmsGlobal.ErrorType GetErrorType8960()
        {
            return errorType8960;
        }

        public void SetErrorType8960(LVEmsGlobal.ErrorType error)
        {
            errorType8960 = error;
        }

        public void SetConnectionMode(ModuleConnectionMode mode)
        {
            connectionMode = mode;
        }

        public ModuleConnectionMode GetConnectionMode()
        {
            return connectionMode;
        }

        public bool InitModule8960()
        {
            uint[] tempId = new uint[3];

            // The connection mode picks the module type; simulated and virtual modules get no
            // device check and always lead to a true return.
            if (connectionMode == ModuleConnectionMode.Simulated)
            {
                acq8960 = new GarmeTecPtsSimulator(module8960Index);
            }
            else if (connectionMode == ModuleConnectionMode.Virtual)
            {
                acq8960 = new GarmeTecPtsVirtual(module8960Index);
            }
            else if (module8960Index != -1)
            {
                try
                {
                    // Opening the wired module may throw, and the catch below turns that into a
                    // false return with acq8960 null.
                    acq8960 = new GarmeTecPtsAcq(LVEmsGlobal.Module.LVDAC_8960, module8960Index);
                    tempId = ((GarmeTecPtsAcq)acq8960).GetDeviceId();
                    deviceId[0] = tempId[0];
                    deviceId[1] = tempId[1];
                    deviceId[2] = tempId[2];

                    // A failed device ID check returns false before the serial number is read, so
                    // serialNumber keeps its previous value. It returns false even where no dialog
                    // can be shown, and the module is released, so no record is read from it.
                    if (!((GarmeTecPtsAcq)acq8960).ValidateDeviceId())
                    {
                        acq8960.Dispose();
                        acq8960 = null;
                        try
                        {
                            MessageBox.Show(Strings.DeviceId8960FailedDlgText,
                                Strings.DeviceIdFailedDlgTitle,
                                MessageBoxButtons.OK);
                        }
                        catch { }
                        return false;
                    }
                }
                catch
                {
                    // The module could not be opened or checked: nothing is left to read from.
                    acq8960 = null;
                    return false;
                }
            }
            // Reached by every path except a failed wired open; with index -1 and no matching mode
            // acq8960 is left as it was, so its serial number is read only if it is set, and true
            // is returned either way.
            LVEmsFunctionality func = new LVEmsFunctionality();
            if (acq8960 != null)
            {
                acq8960.GetModuleSerialNumber(ref func.serialNumber);
                serialNumber = func.ExtractSerialNumber();

            }
            return true;
        }
        
        //----------------------------------------------------------
        // Private Methods
        //----------------------------------------------------------
        /// <summary>
        /// Process 8960 acquisition
        /// </summary>
        private void Process8960()
        {
            // commandNo and module carry the last sent command into the following passes, where
            // its reply is read.
            int commandNo = -1;
            LVEmsGlobal.Module module = LVEmsGlobal.Module.LVDAC_8960;
            int moduleIndex = module8960Index;
            // Holds the outcome of the last write or reply read; a sent command leaves the queue
            // only when it is true.
            bool flag = true;

            LVEmsCommand acqCommand8960;
            int j = 0;

            waiting8960Bytes = 0;

            // The failure window starts when the thread starts, so a failure in the first 10
            // seconds leads to a reconnect attempt.
            init8960DeconnectionTime = DateTime.Now.Ticks;

            // After Stop the loop keeps running while commands remain, so queued commands are
            // still sent before the thread ends.
            while (acqOn || commands8960.Count > 0)
            {
                // A positive count means the last write expects a reply, and it is read before any
                // further command is sent.
                if (waiting8960Bytes > 0)
                {
                    switch (module)
                    {
                        case LVEmsGlobal.Module.LVDAC_8960:
                            {
                                // Every reply handler sets waiting8960Bytes to 0, so exactly one
                                // read is made per command whether or not it succeeds.
                                flag = ProcessCommand8960(commandNo, ref waiting8960Bytes);
                                moduleIndex = module8960Index;
                                if (!flag)
                                {
                                    nb8960Deconnection++;
                                    CheckConnection8960(moduleIndex, ref init8960DeconnectionTime);
                                }
                                else
                                {
                                    // A good reply restarts the failure window, so only failures
                                    // within 10 seconds of the last good reply lead to reconnect
                                    // attempts.
                                    init8960DeconnectionTime = DateTime.Now.Ticks;
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                else
                {
                    // Carries a failed write out of the locked block so that CheckConnection8960
                    // runs after the lock is released.
                    Boolean testErrorConnection = false;

                    lock (thisLock)
                    {
                        if (commands8960.Count > 0)
                        {
                            j = 0; // Not the last
                            if (j < commands8960.Count)
                            {   // Get oldest command
                                acqCommand8960 = ((LVEmsCommand)commands8960[j]);

                                commandNo = (int)acqCommand8960.name;
                                // The reply length is stored before the write so the next pass
                                // reads it; a length of 0 means the command expects no reply and
                                // the next pass sends again.
                                waiting8960Bytes = acqCommand8960.length;

                                module = acqCommand8960.module;

                                switch (module)
                                {
                                    case LVEmsGlobal.Module.LVDAC_8960:
                                        {
                                            moduleIndex = module8960Index;
                                            if (acq8960 != null)
                                            {
                                                flag = acq8960.WriteAcq(acqCommand8960);
                                            }
                                            // A failed write leaves the command at the head of the
                                            // queue for a retry, unless it is EMS_GBL_CLOSE_LVDAM.
                                            if (!flag && acqCommand8960.name != LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM)
                                            {
                                                nb8960Deconnection++;
                                                testErrorConnection = true;
                                            }
                                            else
                                            {
                                                commands8960.RemoveAt(j);
                                            }
                                            break;
                                        }

                                    default:
                                        {
                                            break;
                                        }
                                }
                                // EMS_GBL_CLOSE_LVDAM empties the whole queue and suppresses the connection
                                // check, even when its own write failed.
                                if (acqCommand8960.name == LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM)
                                {
                                    testErrorConnection = false;
                                    commands8960.Clear();
                                }
                            }
                        }
                    }
                    if (testErrorConnection)
                    {
                        CheckConnection8960(moduleIndex, ref init8960DeconnectionTime);
                    }
                }
                // Each pass, whether it sends or reads, is followed by a 10 ms pause.
                Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Send command and data for variable length command
        /// </summary>
        /// <param name="commandNo">Command number</param>
        /// <param name="waitingBytes">Data length</param>
        private bool ProcessCommand8960(int commandNo, ref int waitingBytes)
        {
            bool flag = true;

            // Command numbers with no reply handler drop the expected bytes and count as success,
            // so they also restart the failure window.
            switch (commandNo)
            {
                case (int)LVEmsGlobal.Commands.CMD_ENABLE_8960_DATA:
                    {
                        
                        flag = Process8960Data(ref waitingBytes);
                        break;
                    }
                case (int)LVEmsGlobal.Commands.CMD_ENABLE_8960_SWITCH:
                    {
                        
                        // Switch replies are read and converted like data replies; the only
                        // difference is the polling flag passed to Transfer8960, which adds 2 to
                        // the first value.
                        flag = Process8960Switch(ref waitingBytes);
                        break;
                    }
                case (int)LVEmsGlobal.Commands.CMD_ENABLE_8960_SPEED:
                    {
                        
                        flag = Process8960Speed(ref waitingBytes);
                        break;
                    }
                default:
                    {
                        waitingBytes = 0;
                        break;
                    }
            }
            return flag;
        }

        private bool Process8960Data(ref int nbBytes)
        {
            byte[] srcByte = new byte[15];
            float[] data = new float[7];

            if (acq8960 != null)
            {

                // A 15 byte reply is converted by the controller into the seven floats that
                // Transfer8960 packs.
                if (acq8960.ReadAcq(15, srcByte, (byte)129))
                {
                    _8960Controller.ConvertData(srcByte, data);
                    Transfer8960(data, LVAcqDataType.Synchronous, false);
                    nbBytes = 0;
                    return true;
                }
                // A failed read still clears nbBytes, so that reply is given up instead of being
                // read again.
                nbBytes = 0;
                return false;
            }
            nbBytes = 0;
            return false;
        }
        private bool Process8960Switch(ref int nbBytes)
        {
            byte[] srcByte = new byte[15];
            float[] data = new float[7];

            if (acq8960 != null)
            {

                if (acq8960.ReadAcq(15, srcByte, (byte)129))
                {
                    _8960Controller.ConvertData(srcByte, data);
                    Transfer8960(data, LVAcqDataType.Synchronous, true);
                    nbBytes = 0;
                    return true;
                }
                nbBytes = 0;
                return false;
            }
            nbBytes = 0;
            return false;
        }
        private bool Process8960Speed(ref int nbBytes)
        {
            byte[] srcByte = new byte[6];

            if (acq8960 != null)
            {

                // Speed replies are 6 bytes and go only to the controller; nothing is written to
                // the data buffers.
                if (acq8960.ReadAcq(6, srcByte, (byte)130))
                {
                    _8960Controller.ConvertInstantData(srcByte);
                    nbBytes = 0;
                    return true;
                }
                nbBytes = 0;
                return false;
            }
            nbBytes = 0;
            return false;
        }
        private unsafe void Transfer8960(float[] data, LVAcqDataType type, Boolean polling)
        {
            byte[] tempBuffer = new byte[28];
            int j = 0;

            // The first value gets 2 added for a switch reply and 4 more when an end of sweep was
            // flagged; for example, 1.0 with both becomes 7.0. Clearing endSweep limits the 4 to a
            // single record.
            if (polling) data[0] += 2;
            if (endSweep)
            {
                data[0] += 4;
                endSweep = false;
            }
            // Each float is copied byte by byte in the machine's own byte order, floats in index
            // order, giving 7 × 4 = 28 bytes.
            for (int i = 0; i < 7; i++)
            {
                float temp = data[i];
                tempBuffer[j++] = ((byte*)(&temp))[0];
                tempBuffer[j++] = ((byte*)(&temp))[1];
                tempBuffer[j++] = ((byte*)(&temp))[2];
                tempBuffer[j++] = ((byte*)(&temp))[3];
            }
            
            WriteBuffer(tempBuffer, type);
        }

        /// <summary>
        /// Reconnect module
        /// </summary>
        private LVEmsGlobal.ErrorType Reconnect8960(int moduleIndex)
        {
            Boolean testErrorConnection;

            try
            {
                // Together with the 2 second wait inside the lock, each attempt takes at least 2.5
                // seconds, so at most four attempts start within one 10 second window.
                Thread.Sleep(500);
                testErrorConnection = false;
                {
                    // The lock is held through the 2 second wait, so AddCommand8960 callers block
                    // until the module has been reopened or refused.
                    lock (thisLock)
                    {
                        // The controller is told that the module is gone before it is released,
                        // and told again only after a good reopen.
                        _8960Controller.SetReconnectedState(false);
                        if (acq8960 != null) acq8960.Dispose();

                        Thread.Sleep(2000);	// let the module be ready to receive command
                        waiting8960Bytes = 0;
                        // Commands and any awaited reply from before the drop are discarded, so
                        // none of them reaches the new module.
                        commands8960.Clear();
                        acq8960 = new GarmeTecPtsAcq(LVEmsGlobal.Module.LVDAC_8960, moduleIndex);
                        // A firmware version of 0 is treated as no module present, and a module
                        // whose device id does not validate is refused and released, as at
                        // bring-up; either way the check is run again, and repeated failures
                        // recurse until the 10 second window runs out.
                        if (((GarmeTecPtsAcq)acq8960).GetFirmwareVersion() == 0)
                        {
                            testErrorConnection = true;
                        }
                        else if (!((GarmeTecPtsAcq)acq8960).ValidateDeviceId())
                        {
                            acq8960.Dispose();
                            acq8960 = null;
                            testErrorConnection = true;
                        }
                        else
                        {
                            // The controller is brought back up, in this order, only after the new
                            // module has passed both checks.
                            _8960Controller.Start8960();
                            _8960Controller.SetReconnectedState(true);
                            _8960Controller.Update8960OpStatus();
                            _8960Controller.SetInit8960();
                            _8960Controller.ResetValues();
                        }
                    }
                    if (testErrorConnection)
                    {
                        CheckConnection8960(moduleIndex, ref init8960DeconnectionTime);
                    }
                }
            }
            catch { }
            
            // Returns NoError even after a failed attempt or a swallowed exception, so
            // errorType8960 stays clear while the window is open.
            return LVEmsGlobal.ErrorType.NoError;
        }


        private void CheckConnection8960(int moduleIndex, ref long deconnectionTime)
        {
            // After Stop nothing is reconnected: the queue is emptied so the worker loop can end.
            if (!acqOn)
            {
                lock (thisLock)
                {
                    commands8960.Clear();
                }
                return;
            }
            DateTime time = DateTime.Now;

            // Ticks are 100 ns, so dividing by 10,000,000 gives seconds; for example, a failure 3
            // s after the window opened gives 3.0 and a reconnect, while one after 12 s gives 12.0
            // and an error state.
            if ((time.Ticks - deconnectionTime) / 10000000.0 < 10.0)
            {
                errorType8960 = Reconnect8960(moduleIndex);
            }
            else
            {
                // Past the window, NoError becomes MODULE_8960_ERROR, and BOTH_ERROR_RETRY opens a
                // new window, empties the queue and checks again, which reconnects because the
                // window has just opened; any other error type is kept unchanged.
                switch (errorType8960)
                {
                    case LVEmsGlobal.ErrorType.NoError:
                        errorType8960 = LVEmsGlobal.ErrorType.MODULE_8960_ERROR;
                        break;
                    case LVEmsGlobal.ErrorType.BOTH_ERROR_RETRY:
                        errorType8960 = LVEmsGlobal.ErrorType.NoError;
                        deconnectionTime = DateTime.Now.Ticks;
                        lock (thisLock)
                        {
                            commands8960.Clear();
                        }
                        CheckConnection8960(moduleIndex, ref deconnectionTime);
                        break;
                }
            }
        }

        private void WriteBuffer(byte[] tempbuffer, LVAcqDataType dataType)
        {
            ArrayList dataBuffers;

            // Only buffers registered for this data type get the record; when FindBuffers returns
            // null nothing is written.
            dataBuffers = virtualBuffer.FindBuffers((int)dataType);
            if (dataBuffers != null)
            {
                for (int i = 0; i < dataBuffers.Count; i++)
                {
                    ((LVAcqDataBuffer)(dataBuffers[i])).Write(tempbuffer, 0, tempbuffer.Length);
                }
            }
        }

        private bool IsEqual(byte[] a, byte[] b)
        {
            // Arrays of different lengths, or a null on either side, compare unequal; arrays of
            // equal length are compared byte by byte.
            if (a != null && b != null && a.GetLength(0) == b.GetLength(0))
            {
                for (int i = 0; i < a.GetLength(0); i++)
                {
                    if (a[i] != b[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
  
    }
}
