/*
 * Drives one acquisition module through a server object that is a simulator, a virtual server or
 * real hardware, and turns its replies into byte frames for registered buffers. Callers pick a
 * connection mode, call InitModule9063, register function controllers and buffers, then call
 * Start, which runs Process9063 on a worker thread. The worker takes one queued command at a time,
 * writes it, and on a later pass hands the reply to the Process method for that command. That
 * method converts the raw bytes through _9063Controller and the matching controller, and a
 * Transfer method packs the floats into every buffer for that data type. Failed exchanges lead to
 * CheckConnection9063 and Reconnect9063, and a one-second timer keeps a keep-alive command queued;
 * callers, the timer and the worker all share commands9063.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Forms;
using RaltaLia.GarmeTec.Acq.Resources.Translation;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;


namespace RaltaLia.GarmeTec.Acq
{
	/// <summary>
	/// Until InitModule9063 or the Acq9063 setter supplies a server, Acq9063 is null. In that state
	/// the Process methods only reset their byte count and report success, while the methods that
	/// forward straight to the server need one to be set.
	/// </summary>
	public class LVAcqEmsDaiDataReceiver
	{		
		/// <summary>
		/// WriteBuffer asks this object for every buffer registered under a data type; AddBuffer
		/// and RemoveBuffer change that set while acquisition runs.
		/// </summary>
		protected LVAcqDataVirtualBuffer	virtualBuffer;		
		/// <summary>
		/// Used only after a successful reconnection, to send range, encoder and analog output
		/// settings back to the module; it may stay null.
		/// </summary>
		private LVOutputController			outputController;

		//------------9063-----------------------------------
		//Acquisition
		private LVScopeController			scopeController;
		private LVHarmonicController		harmonicController;
		private LVPhasorController			phasorController;
		private LVMeteringController		meteringController;
		private LVChopperController			chopperController;
		private LVPmsmController			pmsmController;
		private LVGeneratorController		generatorController;
		private LVHomeEnergyController		homeEnergyController;
		private LVThyristorController		thyristorController;
		private LVSvcController				svcController;
		private LVSeriesCompensationController	seriesCompensationController;
		private LVPwmRectifierController	pwmRectifierController;
		private LVSynchroscopeController	synchroscopeController;
		private LVStatComController			statComController;
		private LVDfigController			dfigController;

		/// <summary>
		/// Nonzero means a command has been written and a reply of this many bytes is still to be
		/// read. Process9063 sets it from cmd.length, and every Process method resets it to 0
		/// through its ref parameter, so a command with length 0 never leads to a read.
		/// </summary>
		private int							waiting9063Bytes = 0;
		/// <summary>
		/// Holds the server together with the input range settings, min/max values and clipping
		/// flags that the conversion and range steps share.
		/// </summary>
		private LV9063Controller			_9063Controller;
		/// <summary>
		/// Keeps the worker loop running. Stop clears it, and so does CheckConnection9063 when a
		/// module with another device id answers.
		/// </summary>
		private bool						acqOn = false;
		private Thread						threadProcess9063;		
		private LVEmsGlobal.ACNetwork		acNetwork;
		private int							units = 0;
		/// <summary>
		/// Holds the last result of Reconnect9063, or the state that CheckConnection9063 sets once
		/// the outage window has passed.
		/// </summary>
		private LVEmsGlobal.ErrorType		errorType9063 = LVEmsGlobal.ErrorType.NoError;
		/// <summary>
		/// Goes up on every failed write or read, so one outage with many retries counts many
		/// times.
		/// </summary>
		private int							nb9063Deconnection = 0;
		/// <summary>
		/// Ticks of the last successful exchange; CheckConnection9063 measures the outage from this
		/// value.
		/// </summary>
		private long						init9063DeconnectionTime;

		/// <summary>
		/// Stored here and sent to the output controller again after a reconnection.
		/// </summary>
		private LVEmsGlobal.EncoderEnum		encoderPPR;
		/// <summary>
		/// True from the trigger-state query of a scope acquisition until its data is read. While
		/// it is set, SelectCommand holds some commands back, and a switch-to-automatic command is
		/// written at once.
		/// </summary>
		private bool						waitingScopeData = false;
		/// <summary>
		/// Plays the same role for metering acquisitions and selects the second branch of
		/// SelectCommand.
		/// </summary>
		private bool						waitingMeteringData = false;
		/// <summary>
		/// Once set, AddCommand9063 refuses every new command, including the watchdog's.
		/// </summary>
		private bool						ended = false;
		private System.Timers.Timer		watchDogTimer;
		/// <summary>
		/// Read by InitModule9063 to choose the kind of server, so it must be set before that call.
		/// </summary>
		private ModuleConnectionMode	connectionMode;
		
		/// <summary>
		/// Holds pending LVEmsCommand objects. Every change is made under thisLock.
		/// </summary>
		private ArrayList					commands9063 = new ArrayList();
		/// <summary>
		/// -1 means no hardware module is chosen, and in hardware mode InitModule9063 then opens
		/// nothing. The simulated and virtual servers receive it as their index, and some replies
		/// carry it in a data slot.
		/// </summary>
		private int							module9063Index = -1;

		//For connection verification
		private uint[]						deviceId = new uint[3];
		//10063 serial number
		private string						serialNumber = "";

		//Object used for synchronization
		//Lock function
		private object						thisLock = new object();

		//Constructor
		public LVAcqEmsDaiDataReceiver()
		{
			// Buffers and the worker thread are created here, but the thread is only started by
			// Start.
			virtualBuffer = new LVAcqDataVirtualBuffer();			
			threadProcess9063 = new Thread(new ThreadStart(Process9063));
			threadProcess9063.Name = "ThreadAcq9063";
			commands9063.Clear();
			
			// The watchdog ticks every 1000 ms once started; Start and InitModule9063 for hardware
			// start it.
			watchDogTimer = new Timer();
			watchDogTimer.Elapsed += new ElapsedEventHandler(OnTimerWatchDog);
			watchDogTimer.Interval = 1000;	

			// Starts with no server; the Acq9063 setter fills it in.
			_9063Controller = new LV9063Controller();
		}

		/// <summary>
		/// Setting Acq9063 to null goes through the setter, so the shared controller also drops the
		/// disposed server.
		/// </summary>
		public virtual void Dispose()
		{
			if(Acq9063 != null)
			{
				Acq9063.Dispose();
				Acq9063 = null;
			}
		}

		/// <summary>
		/// The server is kept inside _9063Controller, so this class and the conversion code always
		/// see the same instance.
		/// </summary>
		public GarmeTecPtsServer Acq9063
		{
			set
			{
				// The value is stored first, so the getter used on the next lines already returns
				// the new server.
				_9063Controller.Acq9063 = value;

				// A new server has its serial number read and decoded right away. Assigning null
				// skips the read and leaves the previous serial number in place.
				LVEmsFunctionality temp = new LVEmsFunctionality();
				if(Acq9063 != null)
				{
					Acq9063.GetModuleSerialNumber(ref temp.serialNumber);
					serialNumber = temp.ExtractSerialNumber();					
				}
			}
			get
			{
				return _9063Controller.Acq9063;
			}
		}

		/// <summary>
		/// Write-only; it is read only by AddCommand9063.
		/// </summary>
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

		public void SetOutputController(LVOutputController oc)
		{
			outputController = oc;
		}
		
		public void SetScopeController(LVScopeController pc)
		{
			scopeController = pc;
		}

		public void SetPhasorController(LVPhasorController pc)
		{
			phasorController = pc;
		}

		public void SetMeteringController(LVMeteringController pc)
		{
			meteringController = pc;
		}

		public void SetSeriesCompensationController(LVSeriesCompensationController pc)
		{
			seriesCompensationController = pc;
		}

		public void SetChopperController(LVChopperController pc)
		{
			chopperController = pc;
		}

		public void SetPmsmController(LVPmsmController pc)
		{
			pmsmController = pc;
		}

		public void SetGeneratorCtrlController(LVGeneratorController pc)
		{
			generatorController = pc;
		}

		public void SetHomeEnergyController(LVHomeEnergyController pc)
		{
			homeEnergyController = pc;
		}

		public void SetThyristorController(LVThyristorController pc)
		{
			thyristorController = pc;
		}

		public void SetSvcController(LVSvcController pc)
		{
			svcController = pc;
		}

		public void SetHarmonicController(LVHarmonicController pc)
		{
			harmonicController = pc;
		}

		public void SetPwmRectifierController(LVPwmRectifierController pc)
		{
			pwmRectifierController = pc;
		}

		public void SetSynchroscopeController(LVSynchroscopeController pc)
		{
			synchroscopeController = pc;
		}

		public void SetStatComController(LVStatComController pc)
		{
			statComController = pc;
		}

		public void SetDfigController(LVDfigController pc)
		{
			dfigController = pc;
		}

		
		//return value in datafile unit
		public int GetOutputAOMax(int index)
		{
			// Forwarded to the server, so a server must be set.
			return Acq9063.GetOutputAOMax(index);
		}

		//return value in datafile unit
		public int GetOutputAOMin(int index)
		{
			return Acq9063.GetOutputAOMin(index);
		}

		public int Get9063NbDeconnection()
		{
			return nb9063Deconnection;
		}

		public void AddBuffer(LVAcqDataBuffer acqBuffer)
		{			
			virtualBuffer.AddBuffer(acqBuffer);		
		}

		public void RemoveBuffer(LVAcqDataBuffer acqBuffer)
		{
			virtualBuffer.RemoveBuffer(acqBuffer);
		}		

		/// <summary>
		/// acqOn is set before the thread starts, so the loop condition holds on its first check.
		/// </summary>
		public void Start()
		{						
			acqOn = true;

			// A Thread can run only once, so a finished thread is replaced by a new one. A thread
			// that is still running, for example while draining the queue after Stop, is left as
			// it is and keeps going now that acqOn is true again.
			if(threadProcess9063.ThreadState == ThreadState.Unstarted)
			{
				threadProcess9063.Start();
			}
			else if(threadProcess9063.ThreadState == ThreadState.Stopped)
			{
				threadProcess9063 = new Thread(new ThreadStart(Process9063));
				threadProcess9063.Start();
			}

			watchDogTimer.Start();			
		}

		/// <summary>
		/// The watchdog stops first so no more keep-alive commands are added. The worker keeps
		/// looping while commands remain, so this call spins until the queue is empty and the
		/// thread has exited.
		/// </summary>
		public void Stop()
		{						
			acqOn = false;
			watchDogTimer.Stop();

			//wait for tread to die
			while(threadProcess9063.IsAlive);
		}

		/// <summary>
		/// Returns false if ended is set, or if a persistent command is already pending. It returns
		/// true when the command is queued, merged or handled directly. Runs under thisLock because
		/// the timer thread and the worker also call it.
		/// </summary>
		public bool AddCommand9063(LVEmsCommand cmd, LVEmsGlobal.PoolAdding poolAdding)
		{
			lock(thisLock)
			{
				if(!ended)
				{
					switch(poolAdding)
					{
						// A duplicate has the same name and byte-equal command bytes. For example,
						// the watchdog's one-byte command added every second is queued only once
						// while a copy is still pending. IsEqual never matches null arrays, so
						// commands with null bytes are always added.
						case LVEmsGlobal.PoolAdding.ADD_PERSISTANT:
							for(int i = 0; i < commands9063.Count; i++)
							{
								if((IsEqual(((LVEmsCommand)(commands9063[i])).command, cmd.command)) &&
									(((LVEmsCommand)(commands9063[i])).name == cmd.name))
								{
									return false;
								}
							}
							commands9063.Add(cmd);
							break;

						// The first pending command with the same name takes the new bytes in
						// place and keeps its queue position and length. A setting sent twice
						// before the worker reaches it therefore goes out once, with the latest
						// bytes.
						case LVEmsGlobal.PoolAdding.KeepLatestOnly:
							for(int i = 0; i < commands9063.Count; i++)
							{
								if((((LVEmsCommand)(commands9063[i])).name == cmd.name))
								{
									((LVEmsCommand)(commands9063[i])).command = cmd.command;
									return true;
								}
							}				
							commands9063.Add(cmd);
							break;

						// Everything except switch-to-automatic is appended without any check.
						case LVEmsGlobal.PoolAdding.addNoChk:
							// Pending scope and triggered acquisitions are removed from the back
							// so the indices still to be visited stay valid. The switch command
							// itself is never queued. It is written at once from the caller's
							// thread, under the lock, only when a scope acquisition is waiting for
							// its trigger, and otherwise it is dropped.
							if(cmd.name == LVEmsGlobal.Commands.CMD_9063_SWITCH_TO_AUTOMATIC)
							{
								//remove pending acquisition commands
								for(int i = commands9063.Count - 1; i >= 0; i--)
								{
									if((((LVEmsCommand)commands9063[i]).name == LVEmsGlobal.Commands.CMD_9063_SCOPE) ||
										(((LVEmsCommand)commands9063[i]).name == LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ))
									{
										commands9063.RemoveAt(i);
									}
								}

								if(waitingScopeData)
								{
									Acq9063.WriteAcq(cmd);								
								}						
							}
							else
							{
								commands9063.Add(cmd);
							}
							break;
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reports the scope flag only, not the metering one.
		/// </summary>
		public bool WaitingAcqData
		{
			get
			{
				return waitingScopeData;
			}		
		}


		/// <summary>
		/// Reports 0 unless the module is wired (no module, the simulator, the virtual server).
		/// </summary>
		public void GetFirmwareVersion(int model, ref int version)
		{						
			version = 0;
			if(Acq9063 != null)
			{
				if(Acq9063 is GarmeTecPtsAcq)
				{
					version = ((GarmeTecPtsAcq)Acq9063).GetFirmwareVersion();
				}
			}
		}

		/// <summary>
		/// Returns the value decoded when a server was last assigned; an empty string if none was.
		/// </summary>
		public string GetModuleSerialNumber()
		{
			return serialNumber;
		}

		/// <summary>
		/// The setting is stored first, then ControllerTestInputRange works out the ranges again
		/// and writes an E range to the module for every E input, so a server must be set.
		/// </summary>
		public void SetInputRangeE(int index, LVEmsGlobal.InputRangeE value)
		{
			_9063Controller.inputRangeE[index] = value;

			ControllerTestInputRange();
		}

		public void SetInputRangeI(int index, LVEmsGlobal.InputRangeI value)
		{
			_9063Controller.inputRangeI[index] = value;

			ControllerTestInputRange();

			Acq9063.SetInputRangeI(index, value);
		}

		/// <summary>
		/// With no server, nothing is stored and no range test runs.
		/// </summary>
		public void SetAIInputRange(int index, float rangeMin, float rangeMax)
		{
			if(Acq9063 != null)
			{
				Acq9063.SetAIInputRange(index, rangeMin, rangeMax);
				ControllerTestInputRange();
			}		
		}

		//For scope actually
		public void SetSimulationParameter(int parameter, LVEmsSignal signal)
		{
			if(Acq9063 != null)
			{
				// The exact type test means only simulator instances take these parameters; every
				// other server ignores the call.
				if(Acq9063.GetType() == typeof(GarmeTecPtsSimulator))
				{
					((GarmeTecPtsSimulator)Acq9063).InitParameters(parameter, signal);
				}
			}
		}

		public void SetEncoderValue(float value)
		{
			if(Acq9063 != null)
			{
				// The encoder value is passed only to a simulator, the same way.
				if(Acq9063.GetType() == typeof(GarmeTecPtsSimulator))
				{
					((GarmeTecPtsSimulator)Acq9063).SetEncoderValue(value);
				}
			}
		}

		//Module
		public void SetEncoderPPR(LVEmsGlobal.EncoderEnum value)
		{
			encoderPPR = value;
		}

		//Module
		public LVEmsGlobal.EncoderEnum GetEncoderPPR()
		{
			return encoderPPR;
		}

		/// <summary>
		/// Returns the range the controller derived, which can differ from the stored setting
		/// returned by GetInputRangeSettingE.
		/// </summary>
		public LVEmsGlobal.InputRangeE GetInputRangeE(int index)
		{
			return _9063Controller.GetInputRangeE(index);
		}

		public LVEmsGlobal.InputRangeE GetInputRangeSettingE(int index)
		{
			return _9063Controller.inputRangeE[index];
		}

		/// <summary>
		/// Returns the derived value; GetInputRangeSettingI returns the stored setting.
		/// </summary>
		public LVEmsGlobal.InputRangeI GetInputRangeI(int index)
		{
			return _9063Controller.GetInputRangeI(index);
		}

		public LVEmsGlobal.InputRangeI GetInputRangeSettingI(int index)
		{
			return _9063Controller.inputRangeI[index];
		}

		public LVEmsGlobal.ACNetwork ACNetwork
		{
			set
			{
				acNetwork = value;
			}

			get
			{
				return acNetwork;
			}
		}

		/// <summary>
		/// An index outside the clipping table returns false instead of throwing.
		/// </summary>
		public bool Clipping(int input)
		{
			if(input >= 0 && input < _9063Controller.clipping.Length)
			{
				return _9063Controller.clipping[input];
			}  

			return false;
		}

		public int Units
		{
			set
			{
				units = value;
			}

			get
			{
				return units;
			}
		}

		public int Module9063Index
		{
			set
			{
				module9063Index = value;
			}

			get
			{
				return module9063Index;
			}
		}

		public LVEmsGlobal.ErrorType GetErrorType9063()
		{
			return errorType9063;
		}

		public void SetErrorType9063(LVEmsGlobal.ErrorType error)
		{
			errorType9063 = error;
		}

		/// <summary>
		/// The conversion depends on the ranges the controller currently holds for that input.
		/// </summary>
		public float GetConvertedValue(float level, int input)
		{
			return _9063Controller.GetConvertedValue(level, input);
		}
		
		public void SetConnectionMode(ModuleConnectionMode mode)
		{
			connectionMode = mode;
		}

		/// <summary>
		/// Has the same effect as Dispose.
		/// </summary>
		public void DeleteModule9063()
		{
			if(Acq9063 != null)
			{
				Acq9063.Dispose();
				Acq9063 = null;
			}
		}

		public ModuleConnectionMode GetConnectionMode()
		{
			return connectionMode;
		}

		/// <summary>
		/// Replaces the current server according to connectionMode: simulated, virtual, or hardware
		/// when an index is set. Returns false only when the hardware server cannot be opened or
		/// its device id does not validate, and true on every other path.
		/// </summary>
		public bool InitModule9063()
		{
			uint[] tempDeviceId = new uint[3];

			if(Acq9063 != null)
				Acq9063.Dispose();

			if(connectionMode == ModuleConnectionMode.Simulated)
			{				
				Acq9063 = new GarmeTecPtsSimulator(module9063Index);

				// The controller's max and min tables for the first four inputs are filled from
				// the new server; the conversion and range checks read them.
				for(int i = 0; i < 4; i++)
				{
					_9063Controller.inputMax[i] = Acq9063.GetInputHighMax(i);
					_9063Controller.inputMin[i] = Acq9063.GetInputHighMin(i);
				}
			}
			else if(connectionMode == ModuleConnectionMode.Virtual)
			{
				Acq9063 = new GarmeTecPtsVirtual(module9063Index);

				for(int i = 0; i < 4; i++)
				{
					_9063Controller.inputMax[i] = Acq9063.GetInputHighMax(i);
					_9063Controller.inputMin[i] = Acq9063.GetInputHighMin(i);
				}
			}
			else if(module9063Index != -1)
			{
				//connect 9063 module
				try
				{
					// Opening the hardware server may throw; the catch below turns that into a
					// false result.
					Acq9063 = new GarmeTecPtsAcq(LVEmsGlobal.Module.MODULE_9063, module9063Index);						
					
					// The device id is copied element by element into deviceId, and Reconnect9063
					// compares it later to catch reconnection to a different module.
					tempDeviceId = ((GarmeTecPtsAcq)Acq9063).GetDeviceId();
					deviceId[0] = tempDeviceId[0];
					deviceId[1] = tempDeviceId[1];
					deviceId[2] = tempDeviceId[2];

					// A module whose id does not validate stops initialisation and returns false,
					// even where no dialog can be shown. The watchdog is not started in that case,
					// and the module is released, so no record is read from it.
					if(!((GarmeTecPtsAcq)Acq9063).ValidateDeviceId())
					{
						Acq9063.Dispose();
						Acq9063 = null;
						try
						{
							System.Windows.Forms.MessageBox.Show(Strings.DeviceId9063FailedDlgText, Strings.DeviceIdFailedDlgTitle, System.Windows.Forms.MessageBoxButtons.OK);
						}
						catch{}
						return false;					
					}
					
					watchDogTimer.Start();						
				}
				catch
				{
					// The module could not be opened or checked: nothing is left to read from.
					Acq9063 = null;
					return false;
				}
				
				// Reached only when a validated server is in place, because every failure path
				// above returns first.
				for(int i = 0; i < 4; i++)
				{
					_9063Controller.inputMax[i] = Acq9063.GetInputHighMax(i);
					_9063Controller.inputMin[i] = Acq9063.GetInputHighMin(i);
				}
			}

			return true;
		}

		/// <summary>
		/// The worker loop works in two phases. With no reply pending, it picks a command under the
		/// lock, writes it and records the expected reply length. On a later pass it reads that
		/// reply through ProcessCommand9063. It keeps running after Stop until the queue is empty,
		/// so commands already queued still reach the module.
		/// </summary>
		private void Process9063()
		{
			int commandNo = -1;
			LVEmsGlobal.Module module = LVEmsGlobal.Module.MODULE_9063;
			//device Index
			int moduleIndex = this.module9063Index;
			// retval keeps its last value between passes. When no server is set the write is
			// skipped, and the previous value decides whether the command is removed or a
			// reconnection starts.
			bool retval = true;
			LVEmsCommand cmd;
			int chosenCmd = 0;

			//waiting 9063 bytes
			waiting9063Bytes = 0;

			//deconnection delay initialisation
			init9063DeconnectionTime = DateTime.Now.Ticks;

			while(acqOn || commands9063.Count > 0)
			{				
				//waiting 9063 bytes?
				if(waiting9063Bytes > 0)
				{
					switch(module)
					{
						case LVEmsGlobal.Module.MODULE_9063://asking previous command
							// Every Process method sets the count back to 0, success or not, so a
							// failed read is not read again. A scope or metering poll that is not
							// yet triggered queues its own follow-up command instead.
							retval = ProcessCommand9063(commandNo, ref waiting9063Bytes);

							//to know if module has been opened or not - used for deconnection problem
							moduleIndex = this.module9063Index;

							// A failed read counts as a disconnection and runs the reconnection
							// check. A good one refreshes the start of the outage window.
							if(!retval)
							{
								nb9063Deconnection++;
								CheckConnection9063(moduleIndex, ref init9063DeconnectionTime);
							}
							else
								init9063DeconnectionTime = DateTime.Now.Ticks;
							break;
					}
				}
				else
				{
					// The reconnection runs after the lock is released, so callers of
					// AddCommand9063 are not blocked during its 500 ms waits and retries.
					bool boReconnect = false;

					lock(thisLock)
					{
						if(commands9063.Count > 0)
						{
							// Returns the count itself when every pending command is held back,
							// and then nothing is sent on this pass.
							chosenCmd = SelectCommand();

							if(chosenCmd < commands9063.Count)
							{
								cmd = (LVEmsCommand)commands9063[chosenCmd];

								commandNo = (int)cmd.name;							
								// A length of 0 means the next pass picks a new command instead of
								// reading.
								waiting9063Bytes = cmd.length;
								module = cmd.module;

								switch(module)
								{
									case LVEmsGlobal.Module.MODULE_9063:
										moduleIndex = this.module9063Index;
										
										if(Acq9063 != null)
										{
											retval = Acq9063.WriteAcq(cmd);
										}

										//lost connection
										if(!retval)
										{
											nb9063Deconnection++;
											boReconnect = true;
										}
										else
										{
											//deconnection delai refreshed
											init9063DeconnectionTime = DateTime.Now.Ticks;
											// A command leaves the queue only after a successful
											// write. A failed one stays in place, unless a
											// successful reconnection empties the whole queue.
											commands9063.RemoveAt(chosenCmd);
										}
										break;												
								}

								// After the close command, the queue is emptied and no
								// reconnection is attempted, even if the write failed.
								if(cmd.name == LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM)
								{
									boReconnect = false;
									commands9063.Clear();
								}
							}
						}
					}

					if(boReconnect)
						CheckConnection9063(moduleIndex, ref init9063DeconnectionTime);
				}

				//sleeping to reduce load on buss
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Runs under thisLock from the worker. Without a waiting acquisition it returns 0, the
		/// head of the queue. During a scope wait, it skips as pairs basic settings followed by an
		/// acquisition command, and start-automatic followed by phasor reference, and skips
		/// input-status queries; for example [BASIC_SETTINGS, SCOPE, WATCHDOG] gives 2. The scope
		/// flag is checked first when both flags are set.
		/// </summary>
		private int SelectCommand()
		{
			bool chosen = false;
			int index = 0;

			if(waitingScopeData)
			{
				while(chosen == false && index < commands9063.Count)
				{
					chosen = true;
					//hold all commands which are not 9063 settings
					if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS)
					{
						if((index + 1 < commands9063.Count) &&
							(((((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_SCOPE) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ) ||							
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_METERING) ||
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_HARMONICS)) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS))
							)
						{							
							index += 2;
							chosen = false;
						}																		
					}
					else if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL)
					{													
						if((index + 1 < commands9063.Count) && (((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_PHASOR_REF))
						{							
							index += 2;
							chosen = false;
						}																		
					}
					else if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_INPUTS_STATUS)
					{
						index++;
						chosen = false;
					}														
				}
			}
			else if(waitingMeteringData)
			{
				// During a metering wait, basic settings are always skipped, alone or together
				// with a following acquisition command. [BASIC_SETTINGS, METERING, WATCHDOG] gives
				// index 0, then 1, then 2, so the watchdog goes out. [BASIC_SETTINGS, WATCHDOG]
				// gives 1, whereas the scope branch would pick 0.
				while(chosen == false && index < commands9063.Count)
				{
					chosen = true;
					//hold all commands which are not 9063 settings
					if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS)
					{
						chosen = false;
						if((index + 1 < commands9063.Count) &&
							(((((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_SCOPE) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ) ||							
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_METERING) ||
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_HARMONICS)) || 
							(((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS))
							)
						{							
							index += 1;							
						}																		
						index++;
					}
					else if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL)
					{													
						if((index + 1 < commands9063.Count) && (((LVEmsCommand)commands9063[index + 1]).name == LVEmsGlobal.Commands.CMD_9063_PHASOR_REF))
						{							
							index += 2;
							chosen = false;
						}																		
					}
					else if(((LVEmsCommand)commands9063[index]).name == LVEmsGlobal.Commands.CMD_9063_INPUTS_STATUS)
					{
						index++;
						chosen = false;
					}														
				}
			}

			return index;
		}


		//**************************************************************************************************
		//**************************** 9063 functions *******************************************************
		//**************************************************************************************************
		

		private bool ProcessCommand9063(int commandNo, ref int waitingBytes)
		{
			bool boReturn = true;

			switch(commandNo)
			{
				case (int)LVEmsGlobal.Commands.CMD_9063_SCOPE:
					boReturn = ProcessScopeData(ref waitingBytes, false);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ:					
				case (int)LVEmsGlobal.Commands.CMD_9063_LENGHT_BEFORE_TRIGGER:
					boReturn = ProcessScopeData(ref waitingBytes, true);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_HARMONICS:
					boReturn = ProcessHarmonicData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS:
					boReturn = ProcessHarmonicDataAutomatic(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_PHASOR_REF:
					boReturn = ProcessPhasorRef(ref waitingBytes);
					break;
				
				case (int)LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA:
					boReturn = ProcessPhasorData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_METERING:
				case (int)LVEmsGlobal.Commands.CMD_9063_METERING_LENGHT_BEFORE_TRIGGER:
					boReturn = ProcessMeteringData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_CHOPPER:
					boReturn = ProcessChopperData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_PMSM:
					boReturn = ProcessPmsmData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_GENERATOR_CNTRL:
					boReturn = ProcessGeneratorCtrlData(ref waitingBytes);					
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_HOME_ENERGY:
					boReturn = ProcessHomeEnergyData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_THYRISTOR:
					boReturn = ProcessThyristorData(ref waitingBytes);
					break;
				
				case (int)LVEmsGlobal.Commands.CMD_9063_SERIES_COMPENSATION:
					boReturn = ProcessSeriesCompensationData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_SVC:
					boReturn = ProcessSvcData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_PWM_RECTIFIER:
					boReturn = ProcessPwmRectifierData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_STAT_COM:
					boReturn = ProcessStatComData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_SYNCHROSCOPE:
					boReturn = ProcessSynchroscopeData(ref waitingBytes);
					break;

				case (int)LVEmsGlobal.Commands.CMD_9063_DFIG:
					boReturn = ProcessDfigData(ref waitingBytes);
					break;

				default:
					waitingBytes = 0;
					break;
			}			

			return boReturn;
		}

		/// <summary>
		/// Polls the trigger state before reading data. If the module reports 0, it queues a
		/// trigger-length command with the same byte count, keeps waitingScopeData set and returns
		/// true without publishing, so the read is tried again on a later pass. Otherwise it reads
		/// nbBytes from the main endpoint, converts two bytes per sample, and publishes one scope
		/// frame.
		/// </summary>
		private bool ProcessScopeData(ref int nbBytes, bool trigHard)
		{
			byte[] sample = new byte[nbBytes];
			byte[] acqState = new byte[1];
			float[] scopeData = new float[nbBytes / 2];

			//state machine for 9063 acq
			float[] outputData = new float[9217];
			bool returnValue = true;
			bool noWait = true;
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = LVEmsGlobal.Commands.CMD_9063_ACQ_STATE;
			cmd.command = new byte[1];
			cmd.command[0] = 0x10;
			cmd.length = 0;
			cmd.module = LVEmsGlobal.Module.MODULE_9063;
				
			if(Acq9063 != null)
			{
				//Ask state of acq
				waitingScopeData = true;
				returnValue = Acq9063.WriteAcq(cmd);
				if(returnValue)
					returnValue = Acq9063.ReadAcq(1, acqState, (byte)LVEmsGlobal.EndPoints.Trig);//read busy flag

				// If the write or the state read fails, noWait stays true and control reaches the
				// else branch below, which publishes this still all-zero array and returns false.
				if(returnValue && (acqState[0] == 0))//un trigg
				{
					noWait = false;//un trigg occured


					//set trigger pos to negative value around so y= 0 volt correspond pretty well
					LVEmsCommand cmdTrigg = new LVEmsCommand();
					cmdTrigg.name = LVEmsGlobal.Commands.CMD_9063_LENGHT_BEFORE_TRIGGER;
					cmdTrigg.command = new byte[1];
					cmdTrigg.command[0] = 1;
					cmdTrigg.length = nbBytes;
					cmdTrigg.module = LVEmsGlobal.Module.MODULE_9063;
				
					// ADD_PERSISTANT keeps one pending follow-up, even when the trigger is polled
					// many times before it fires.
					AddCommand9063(cmdTrigg, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
				}

				if(returnValue)
				{
					if(noWait)
					{
						waitingScopeData = false;
						//read data
						returnValue = Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main);
					}
				}
				
				if(noWait)//else not trigged we let graph empty
				{
					if(returnValue)
					{						
						_9063Controller.ResetInputMinMax();			
						
						int numInput = scopeController.NbInput;						
						int samples = scopeController.NbSamplePerInput;
						// The reply length decides the channel count. For example, 8192 bytes at
						// 1024 samples per input gives 4096 samples, so 4 inputs, and this value
						// replaces the controller's NbInput whenever they differ.
						int inputsInReply = ((nbBytes / 2) / samples);
						int[] no = scopeController.GetInputs();

						if(numInput != inputsInReply)
						{
							numInput = inputsInReply;
						}

						// Conversion errors are ignored, so a frame is still built from whatever
						// was converted and then published.
						try
						{
							_9063Controller.Convert9063Data(numInput, no, samples, sample, scopeData);
						}
						catch{}

						// The ranges are checked again after each conversion, so the min and max
						// of this frame decide the next range setting.
						ControllerTestInputRange();

						scopeController.ConvertDataForScope(scopeData, outputData);
						TransferScope(outputData, LVAcqDataType.DATA_SCOPE);
         
						nbBytes = 0;
						return true;
					}
					else
					{
						TransferScope(outputData, LVAcqDataType.DATA_SCOPE);
				
						nbBytes = 0;
						return false;
					}
				}
				nbBytes = 0;
				return true;
			}

			nbBytes = 0;
			return true;
		}


		/// <summary>
		/// The controller works out new ranges first. Then every E input gets a range written to
		/// the module: MAX_600_V when inputRangeMax holds 800 for it, MAX_150_V otherwise. Every
		/// caller ends up writing to the server, so one must be set.
		/// </summary>
		private void ControllerTestInputRange()
		{
			_9063Controller.TestInputRange();

			//check for E changing
			for(int i = 0; i < _9063Controller.inputRangeE.Length; i++)
			{
				if(_9063Controller.inputRangeMax[i] == 800)
				{
					Acq9063.SetInputRangeE(i, LVEmsGlobal.InputRangeE.MAX_600_V);
				}		
				else
				{
					Acq9063.SetInputRangeE(i, LVEmsGlobal.InputRangeE.MAX_150_V);
				}									
			}
		}

		//Harmonics initialisation
		private bool ProcessHarmonicData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] harmonicData = new float[nbBytes / 2];
			float[] outputData = new float[43];

			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main))//harmonics cmd
				{					
					_9063Controller.ResetInputMinMax();			
			
					int numInput = harmonicController.NbInput;
					int[] no = harmonicController.GetInputs();
				
					_9063Controller.Convert9063Data(numInput, no, (nbBytes / 2), sample, harmonicData);
					ControllerTestInputRange();
					harmonicController.ConvertDataForHarmonic(harmonicData, outputData);
					
					//transfer data (send to transfer)
					TransferHarmonic(outputData, LVAcqDataType.DATA_HARMONIC);

					nbBytes = 0;
					return true;
				}
				else
				{									
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}


		//Harmonics initialisation
		private bool ProcessHarmonicDataAutomatic(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] harmonicData = new float[nbBytes / 2];

			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main))//harmonics cmd
				{					
					_9063Controller.ResetInputMinMax();			
					float fundamentalFreq;
					
					int numInput = harmonicController.NbInput;
					int[] no = harmonicController.GetInputs();
				
					_9063Controller.Convert9063Data(numInput, no, (nbBytes / 2), sample, harmonicData);
					ControllerTestInputRange();
					
					fundamentalFreq = harmonicController.FindFundamentalFreq(harmonicData, 8192);						
					harmonicController.FinishAutomaticAcq(fundamentalFreq);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}


		//Phasor Ref
		private bool ProcessPhasorRef(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] phasorRefData = new float[nbBytes / 2];			

			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main))//phasor cmd
				{					
					_9063Controller.ResetInputMinMax();
                    						
					int[] no = new int[1];
					no[0] = phasorController.GetPhasorRef();
				
					_9063Controller.Convert9063Data(1, no, 2048, sample, phasorRefData); 

					LVInstrumentsCalcul calcul = new LVInstrumentsCalcul(phasorRefData);
					float period = 1.0f / 12800.0f;				
					float fundamentalFreq = (float)calcul.CalculFrequency((double)period);	

					phasorController.FinishPhasorAcq(fundamentalFreq);
					
					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;						
		}


		//Phasor initialisation
		private bool ProcessPhasorData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes * 2];
			float[] phasorData = new float[nbBytes];
			float[] outputData = new float[24];
		
			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main))//phasor cmd
				{					
					_9063Controller.ResetInputMinMax();			
			
					int numInput = phasorController.NbInput;
					// The reply holds nbBytes / NbSamplePerInput inputs, and the lower of this
					// value and NbInput is converted. For example, 4096 with 512 per input gives
					// 8, so with 3 inputs selected, 3 are converted.
					int inputsInReply = nbBytes / phasorController.NbSamplePerInput;
					int[] no = phasorController.GetInputs();
				
					if(numInput < inputsInReply)
					{
						_9063Controller.Convert9063Data(numInput, no, phasorController.NbSamplePerInput, sample, phasorData);
					}
					else
					{
						_9063Controller.Convert9063Data(inputsInReply, no, phasorController.NbSamplePerInput, sample, phasorData);				
					}
					ControllerTestInputRange();

					// The phasor controller fills 24 floats, and TransferPhasor publishes exactly
					// 24.
					phasorController.ConvertDataForPhasor(phasorData, outputData);					
					//transfer data (send to transfer)
					TransferPhasor(outputData, LVAcqDataType.DATA_PHASOR);

					nbBytes = 0;
					return true;
				}
				else
				{									
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}


		/// <summary>
		/// Uses the same trigger poll as scope data, with the metering flag and its own
		/// trigger-length command. The number of samples per input depends on whether the encoder
		/// block is present. With no inputs and no encoder, nothing is published and it returns
		/// true.
		/// </summary>
		private bool ProcessMeteringData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			byte[] acqState = new byte[1];
			float[] meteringData = new float[nbBytes / 2];
			
			//state machine for 9063 acq
			float[] outputData = new float[16385 * 2];
			bool returnValue = true;
			bool noWait = true;
			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = LVEmsGlobal.Commands.CMD_9063_ACQ_STATE;
			cmd.command = new byte[1];
			cmd.command[0] = 0x10;
			cmd.length = 0;
			cmd.module = LVEmsGlobal.Module.MODULE_9063;
				
			if(Acq9063 != null)
			{
				//Ask state of acq
				waitingMeteringData = true;
				returnValue = Acq9063.WriteAcq(cmd);
				if(returnValue)
					returnValue = Acq9063.ReadAcq(1, acqState, (byte)LVEmsGlobal.EndPoints.Trig);//read busy flag

				if(returnValue && (acqState[0] == 0))//un trigg
				{
					noWait = false;//un trigg occured
				

					//set trigger pos to negative value around so y= 0 volt correspond pretty well
					LVEmsCommand cmdTrigg = new LVEmsCommand();
					cmdTrigg.name = LVEmsGlobal.Commands.CMD_9063_METERING_LENGHT_BEFORE_TRIGGER;
					cmdTrigg.command = new byte[1];
					cmdTrigg.command[0] = 1;
					cmdTrigg.length = nbBytes;
					cmdTrigg.module = LVEmsGlobal.Module.MODULE_9063;
				
					AddCommand9063(cmdTrigg, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
				}

				if(returnValue)
				{
					if(noWait)
					{
						waitingMeteringData = false;
						//read data
						returnValue = Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main);

					}
				}
				
				if(noWait)//else not trigged we let graph empty
				{
					if(returnValue)
					{
						_9063Controller.ResetInputMinMax();			
			
						int numInput = meteringController.NbInput;
						int[] no = meteringController.GetInputs();
						int nbSamples;

						if((numInput == 0) && (!meteringController.Encoder))
						{
							nbBytes = 0;
							return true;
						}
				
						if(meteringController.Encoder && numInput == 0)
						{							
							nbSamples = 0;
						}
						else if(meteringController.Encoder)
						{
							// With the encoder on, the last 512 bytes hold encoder data and are
							// left out. For example, 8704 bytes with 2 inputs gives (8704 - 512) /
							// 2 / 2 = 2048 samples per input, the same as 8192 bytes without the
							// encoder.
							nbSamples = ((nbBytes - 512) / 2) / numInput;
						}
						else
						{
							nbSamples = (nbBytes / 2) / numInput;
						}
				
						_9063Controller.Convert9063Data(numInput, no, nbSamples, sample, meteringData);

						if(meteringController.Encoder)
						{
							// The first two bytes of the trailing 512-byte block form a
							// little-endian 16-bit value, minus 32768 so it is centred on zero.
							// Bytes 0x00, 0x80 give 32768 - 32768 = 0. The result goes in the last
							// metering slot.
							int encoderValue = ((sample[sample.Length - 511] << 8) + sample[sample.Length - 512]) - 32768;
							meteringData[meteringData.Length - 1] = encoderValue;
						}

						ControllerTestInputRange();

						meteringController.ConvertData(meteringData, outputData);
						// outputData has 16385 × 2 = 32770 slots, and the last one carries the
						// module index so receivers can tell modules apart.
						outputData[32769] = module9063Index;

						//transfer data (send to transfer)
						TransferMetering(outputData, LVAcqDataType.DATA_METERING);

						nbBytes = 0;
						return true;
					}
					else
					{						
						// A failed exchange still publishes a frame, this all-zero array, and
						// reports false.
						TransferMetering(outputData, LVAcqDataType.DATA_METERING);
						nbBytes = 0;
						return false;
					}
				}
				nbBytes = 0;
				return true;
			}

			nbBytes = 0;
			return true;
		}

		/// <summary>
		/// The function-control readers share one shape. Each reads nbBytes from the literal
		/// endpoint 131, lets its controller decode them into a fixed-size float array, and
		/// publishes that array. A failed read publishes nothing and returns false, and with no
		/// server it returns true.
		/// </summary>
		private bool ProcessChopperData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] chopperData = new float[5];

			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//chopper cmd
				{					
					//format data coming from packet					
					chopperController.ConvertData(sample, chopperData);

					//transfer data (send to transfer)
					TransferChopper(chopperData, LVAcqDataType.DATA_CHOPPER);

					nbBytes = 0;
					return true;
				}
				else
				{			
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessPmsmData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			// Four floats are decoded and published as DATA_PMSM.
			float[] pmsmData = new float[4];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//pmsm cmd					
				{					
					pmsmController.ConvertData(sample, pmsmData);
					TransferPmsm(pmsmData, LVAcqDataType.DATA_PMSM);
					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessGeneratorCtrlData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			// Seven floats, all filled by the generator controller, are published.
			float[] generatorData = new float[6 + 1];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//generator cmd
				{					
					generatorController.ConvertData(sample, generatorData);
					TransferGeneratorCtrl(generatorData, LVAcqDataType.DATA_GENERATOR_CNTRL);
					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessHomeEnergyData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] homeEnergyData = new float[6 + 1];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//home energy cmd
				{									
					homeEnergyController.ConvertData(sample, homeEnergyData);
					TransferHomeEnergy(homeEnergyData, LVAcqDataType.DATA_HOME_ENERGY);
									
					// Only for the HEMS type are the decoded values passed on to
					// GetFeedForwardData, and only after the frame has been written to the
					// buffers.
					if(homeEnergyController.GetHomeEnergyType() == LVEmsHomeEnergy.FunctionType.TYPE_HEMS)
					{
						homeEnergyController.GetFeedForwardData(homeEnergyData);
					}

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessThyristorData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] thyristorData = new float[6 + 1];
			

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//thyristor cmd
				{					
					thyristorController.ConvertData(sample, thyristorData);				

					// The seventh slot, index 6, carries the module index after the controller has
					// decoded the rest.
					thyristorData[6] = module9063Index;

					//transfer data (send to transfer)
					TransferThyristor(thyristorData, LVAcqDataType.DATA_THYRISTOR);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessSvcData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] svcData = new float[4];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//svc cmd
				{					
					svcController.ConvertData(sample, svcData);
					// The last of the four slots carries the module index; the controller fills
					// the first three.
					svcData[3] = module9063Index;
					TransferSvc(svcData, LVAcqDataType.DATA_SVC);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessPwmRectifierData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] pwmRectifierData = new float[4];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//pwm cmd
				{					
					// All four slots come from the controller; no module index is added.
					pwmRectifierController.ConvertData(sample, pwmRectifierData);
					TransferPwmRectifier(pwmRectifierData, LVAcqDataType.DATA_PWM_RECTIFIER);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessSynchroscopeData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] synchroscopeData = new float[5];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//synchroscope cmd
				{					
					// Five floats are decoded and published as DATA_SYNCHROSCOPE.
					synchroscopeController.ConvertData(sample, synchroscopeData);
					TransferSynchroscope(synchroscopeData, LVAcqDataType.DATA_SYNCHROSCOPE);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}
		/// <summary>
		/// Converts like the metering data without an encoder, with nbSamples = (nbBytes / 2) /
		/// NbInput. With no inputs selected, nothing is published and it returns true.
		/// </summary>
		private bool ProcessSeriesCompensationData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] seriesCompensationData = new float[nbBytes / 2];
			float[] outputData = new float[16384 * 2 + 1];

			if(Acq9063 != null)
			{
				//Ask data
				if(Acq9063.ReadAcq(nbBytes, sample, (byte)LVEmsGlobal.EndPoints.Main))//series compensation cmd
				{					
					_9063Controller.ResetInputMinMax();			
			
					int numInput = seriesCompensationController.NbInput;
					int[] no = seriesCompensationController.GetInputs();
				
					if(numInput == 0)
					{
						nbBytes = 0;
						return true;
					}

					int nbSamples = (nbBytes / 2) / numInput;
					_9063Controller.Convert9063Data(numInput, no, nbSamples, sample, seriesCompensationData);

					ControllerTestInputRange();
					seriesCompensationController.ConvertData(seriesCompensationData, outputData);

					//additional data for 9063 module identification
					outputData[32768] = module9063Index;
				
					//transfer data (send to transfer)
					TransferMetering(outputData, LVAcqDataType.DATA_SERIES);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessStatComData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] statComData = new float[4];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//statcom cmd
				{					
					statComController.ConvertData(sample, statComData);
					// As with SVC, the last of the four slots carries the module index.
					statComData[3] = module9063Index;
					TransferStatCom(statComData, LVAcqDataType.DATA_STAT_COM);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		private bool ProcessDfigData(ref int nbBytes)
		{
			byte[] sample = new byte[nbBytes];
			float[] dfigData = new float[4];

			if(Acq9063 != null)
			{				
				if(Acq9063.ReadAcq(nbBytes, sample, 131))//dfig cmd
				{					
					dfigController.ConvertData(sample, dfigData);
					// Four floats are decoded and published as DATA_DFIG.
					TransferDfig(dfigData, LVAcqDataType.DATA_DFIG);

					nbBytes = 0;
					return true;
				}
				else
				{
					nbBytes = 0;
					return false;					
				}
			}

			nbBytes = 0;
			return true;
		}

		//**************************************************************************************************
		//**************************** transfer function ****************************************************
		//**************************************************************************************************

		private void TransferScope(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[((9 * scopeController.NbSamplePerInput * 4)) + 4];
			// Packs 9 × NbSamplePerInput + 1 floats whatever inputs were selected. For example,
			// 1024 samples per input gives 9217 floats and 36868 bytes.
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < ((9 * scopeController.NbSamplePerInput) + 1); i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					// Copies the four bytes of each float in host memory order, as
					// BitConverter.GetBytes does, so receivers must decode with the same byte
					// order.
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);
				}
			}
	
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}
				
		/// <summary>
		/// Packs the whole array in the same way, four bytes per float; the packing methods below
		/// differ only in the data they get.
		/// </summary>
		private void TransferHarmonic(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected			
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);					
				}
			}
	
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferPhasor(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected			
			byte[] tempBuffer = new byte[24 * 4];
			// Exactly 24 floats are packed whatever the array length, so the phasor array must
			// hold at least 24.
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i< 24; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);					
				}
			}
	
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferMetering(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			// Used for both metering and series compensation frames; for a 32770-float metering
			// frame this gives 131080 bytes.
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i< data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);					
				}
			}

			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferChopper(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}

			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferPmsm(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);							
				}
			}

			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferVelo(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
			
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferGeneratorCtrl(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
		
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferHomeEnergy(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}

			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferThyristor(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferSvc(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferPwmRectifier(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}

			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferStatCom(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferSynchroscope(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
	
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		private void TransferDfig(float[] data, LVAcqDataType type)
		{
			//only send what channels have been selected
			byte[] tempBuffer = new byte[data.Length * 4];
			int buffIndex = 0;
			
			//conversion des donnees brutes
			for(int i = 0; i < data.Length; i++)
			{
				float tempFloat = data[i];
				unsafe
				{					
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 0);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 1);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 2);
					tempBuffer[buffIndex++] = *((byte*)(&tempFloat) + 3);								
				}
			}
	
			//buffer output data			
			WriteBuffer(tempBuffer, type);
		}

		//try to reconnect 
		private LVEmsGlobal.ErrorType Reconnect9063(int moduleIndex)
		{
			// Makes one reconnection attempt. It waits 500 ms, reconnects the current server, then
			// checks the device id against the one saved at init. It returns NOT_SAME_ID for a
			// different module, and CANT_OPEN when the id does not validate or any step throws. On
			// success it clears pending state and the queue, sends the output settings again, and
			// reopens every function controller that reports being opened.
			uint[] tempDeviceId = new uint[3];
			int result = 0;

			try
			{
				Thread.Sleep(500);
                				
				// try to connect		
				result = Acq9063.Connect(LVEmsGlobal.Module.MODULE_9063, moduleIndex);
				
				if(((GarmeTecPtsAcq)Acq9063).ValidateDeviceId())
				{				
					//fail concerning reconnection to a module not with same part number
					tempDeviceId = ((GarmeTecPtsAcq)Acq9063).GetDeviceId();
					if((deviceId[0] != tempDeviceId[0]) || (deviceId[1] != tempDeviceId[1]) || (deviceId[2] != tempDeviceId[2]))
					{
						return LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_NOT_SAME_ID;
					}				
				}
				else
				{
					return LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_CANT_OPEN;
				}
									
				//clear pending buffer
				waitingScopeData = false;				
				waitingMeteringData = false;
				waiting9063Bytes = 0;
				lock(thisLock)
				{
					commands9063.Clear();
				}
				
				// The output settings are sent again before the function controllers are reopened.
				// Each controller is reopened only if it is set and reports itself opened, and
				// SetInitControl follows each reopen.
				if(outputController != null)
				{
					outputController.UpdateRange();
					outputController.UpdateEncoderPPR(encoderPPR);
					outputController.UpdateAnalogOutputs();
				}
				
				if(chopperController != null && chopperController.ChopperOpened)
				{
					chopperController.OpenChoppers();
					chopperController.SetInitControl();	
				}
				
				if(pmsmController != null && pmsmController.PmsmOpened)
				{
					pmsmController.OpenPmsm();
					pmsmController.SetInitControl();	
				}
				
				if(generatorController != null && generatorController.GeneratorCtrlOpened)
				{
					generatorController.OpenGeneratorCtrl();
					generatorController.SetInitControl();	
				}							
				
				if(homeEnergyController != null && homeEnergyController.HomeEnergyOpened)
				{
					homeEnergyController.OpenHomeEnergy();
					homeEnergyController.SetInitControl();
				}
				
				if(thyristorController != null && thyristorController.ThyristorOpened)
				{
					thyristorController.OpenThyristors();
					thyristorController.SetInitControl();	
				}
				
				if(svcController != null && svcController.SvcOpened)
				{
					svcController.OpenSvc();
					svcController.SetInitControl();	
				}
				
				if(pwmRectifierController != null && pwmRectifierController.PwmRectifierOpened)
				{
					pwmRectifierController.OpenPwmRectifier();
					pwmRectifierController.SetInitControl();	
				}

				if(statComController != null && statComController.StatComOpened)
				{
					statComController.OpenStatCom();
					statComController.SetInitControl();	
				}

				if(synchroscopeController != null && synchroscopeController.SynchroscopeOpened)
				{
					synchroscopeController.OpenSynchroscope();
					synchroscopeController.SetInitControl();	
				}

				if(dfigController != null && dfigController.DfigOpened)
				{
					dfigController.OpenDfig();
					dfigController.SetInitControl();				
				}
			}			
			catch
			{
				// A connection or reopen that throws is a failed attempt, tried again like one.
				return LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_CANT_OPEN;
			}

			return LVEmsGlobal.ErrorType.NoError;
		}

		/// <summary>
		/// Handles a failed exchange. If acquisition is stopped, it only empties the queue. Within
		/// 10 s of the last success it attempts a reconnection, and CANT_OPEN calls itself again,
		/// so attempts repeat about every 500 ms until one succeeds, a different module answers, or
		/// the window runs out. Once 10 s have passed, later failures make no more attempts here
		/// until a successful exchange refreshes the time.
		/// </summary>
		private void CheckConnection9063(int moduleIndex, ref long deconnectionTime)
		{
			if(!acqOn)
			{
				lock(thisLock)
				{
					commands9063.Clear();
				}
				return;
			}

			double elapsedSeconds;
			DateTime nowDateTime;

			nowDateTime = DateTime.Now;				
					
			// Ticks are 100 ns, so 10^7 make a second; a difference of 25,000,000 ticks gives 2.5
			// s.
			elapsedSeconds = (double)(nowDateTime.Ticks - deconnectionTime) / (10 * 1000 * 1000);
			if(elapsedSeconds < 10.0)//10 seconds before allowing error
			{
				//try to reconnect
				errorType9063 = Reconnect9063(moduleIndex);
						
				switch(errorType9063)
				{
					case LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_CANT_OPEN:
						CheckConnection9063(moduleIndex, ref deconnectionTime);
						break;

					// A different module ends acquisition: the queue is emptied, acqOn is cleared
					// and the watchdog stops, so the worker exits on its next check.
					case LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_NOT_SAME_ID:
						errorType9063 = LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_NOT_SAME_ID;
						deconnectionTime = DateTime.Now.Ticks;	
					
						lock(thisLock)
						{
							commands9063.Clear();
						}
						acqOn = false;
						watchDogTimer.Stop();
						break;

					default:
						break;
				}
			}
			else
			{
				// Past the window, waiting flags are dropped so queued commands are no longer held
				// back.
				waitingScopeData = false;
				waitingMeteringData = false;
			
				switch(errorType9063)
				{
					//system totaly disconnected
					case LVEmsGlobal.ErrorType.NoError:
					// NoError or CANT_OPEN becomes RECONNECTING, and no reconnection is attempted
					// on this call.
					case LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_CANT_OPEN:
						errorType9063 = LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_RECONNECTING;
						break;

					//system have been succesfully reconnected
					//9063 module is back to initial stage so must select output controller, must select module, must select parameters
					case LVEmsGlobal.ErrorType.ERROR_DEVICE_9063_RECONNECTED:
						// RECONNECTED becomes NoError and restarts the window. The queue is
						// emptied, and calling the check again now falls inside the 10 s, so it
						// tries Reconnect9063.
						errorType9063 = LVEmsGlobal.ErrorType.NoError;
						deconnectionTime = DateTime.Now.Ticks;																	
					
						lock(thisLock)
						{
							commands9063.Clear();
						}

						CheckConnection9063(moduleIndex, ref deconnectionTime);

						break;
					
					default:
						break;
				}
			}
		}

		/// <summary>
		/// The same byte array goes to every buffer registered for the type; with no such buffers
		/// the frame is dropped.
		/// </summary>
		private void WriteBuffer(byte[] tempbuffer, LVAcqDataType dataType)
		{
			ArrayList buffers = virtualBuffer.FindBuffers((int) dataType);
			if(buffers != null)
			{
				for(int i = 0; i < buffers.Count; i++)
				{								
					((LVAcqDataBuffer)(buffers[i])).Write(tempbuffer, 0, tempbuffer.Length);															
				}
			}
		}
		
		/// <summary>
		/// Arrays are equal only if both are non-null and match in length and every byte; null is
		/// never equal, even to another null.
		/// </summary>
		private bool IsEqual(byte[] a, byte[] b)
		{
			if(a != null && b != null && a.GetLength(0) == b.GetLength(0))
			{						
				for(int i = 0; i < a.GetLength(0); i++)
				{
					if(a[i] != b[i])
						return false;
				}
				return true;
			}

			return false;
		}

		//watchdog for 9063 module
		private void OnTimerWatchDog(Object source, ElapsedEventArgs e)
		{			
			LVEmsCommand cmd = new LVEmsCommand();
			cmd.name = LVEmsGlobal.Commands.CMD_9063_WATCHDOG;
			cmd.command = new byte[1];
			cmd.command[0] = 0x0f;
			cmd.length = 0;
			cmd.module = LVEmsGlobal.Module.MODULE_9063;

			AddCommand9063(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);			
		}
	}
}
