/*
 * Runs a background loop that takes 8540 commands from a locked queue one at a time and writes
 * each to the module object. When a command expects a reply, the loop reads and decodes that reply
 * before sending the next command. SetConnectionMode and Module8540Index decide what
 * InitModule8540 creates, and the PortCom8540 setter and the loop both use that object. The
 * registered LV8540Controller decodes data replies, which are packed as raw floats and written to
 * every buffer registered for the 8540 data type.
 */
using RaltaLia.Acq;
using RaltaLia.GarmeTec;
using RaltaLia.GarmeTec.LVEmsCommon;
using System;
using System.Collections;
using System.Threading;

namespace RaltaLia.GarmeTec.Acq
{
  public class LV8540Receiver
  {
    /// <summary>
    /// AddCommand8540 and the loop's dequeue step both take thisLock before they change this list.
    /// </summary>
    private ArrayList commands8540 = new ArrayList();
    private object thisLock = new object();
    private int module8540Index = -1;
    protected LVAcqDataVirtualBuffer virtualBuffer;
    private LV8540Controller _8540Controller;
    private GarmeTecPtsServer acq8540;
    private int waiting8540Bytes;
    private bool acqOn;
    private Thread threadProcess8540;
    private int portCom8540;
    private ModuleConnectionMode connectionMode;

    public LV8540Receiver()
    {
      virtualBuffer = new LVAcqDataVirtualBuffer();
      threadProcess8540 = new Thread(new ThreadStart(Process8540));
      threadProcess8540.Name = "ThreadAcq8540";
      commands8540.Clear();
    }

    public virtual void Dispose()
    {
      if (acq8540 == null)
        return;
      acq8540.Dispose();
      acq8540 = null;
    }

    public void Set8540Controller(LV8540Controller pc)
    {
      _8540Controller = pc;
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
    /// A thread that has ended cannot be restarted, so a stopped thread is replaced with a new one
    /// on the same loop. A running thread is left as it is.
    /// </summary>
    public void Start()
    {
      acqOn = true;
      if (threadProcess8540.ThreadState == System.Threading.ThreadState.Unstarted)
        threadProcess8540.Start();
      else if (threadProcess8540.ThreadState == System.Threading.ThreadState.Stopped)
      {
        threadProcess8540 = new Thread(new ThreadStart(Process8540));
        threadProcess8540.Start();
      }
    }

    /// <summary>
    /// Waits in a spin loop. The loop keeps running while commands remain, so this returns only
    /// after the queue is empty and the thread has ended.
    /// </summary>
    public void Stop()
    {
      acqOn = false;
      do
        ;
      while (threadProcess8540.IsAlive);
    }

    /// <summary>
    /// ADD_PERSISTANT refuses a command whose name and payload match a queued one, and returns
    /// false. KeepLatestOnly overwrites the payload of the first queued command with the same name
    /// and keeps its place in the queue. addNoChk always appends. A mode that is not listed adds
    /// nothing but still returns true.
    /// </summary>
    public bool AddCommand8540(LVEmsCommand cmd, LVEmsGlobal.PoolAdding poolAdding)
    {
      lock (thisLock)
      {
        switch (poolAdding)
        {
          case LVEmsGlobal.PoolAdding.ADD_PERSISTANT:
            for (int index = 0; index < commands8540.Count; ++index)
            {
              // IsEqual is false when either payload is null, so commands without a payload never
              // count as duplicates.
              if (IsEqual(((LVEmsCommand) commands8540[index]).command, cmd.command) && ((LVEmsCommand) commands8540[index]).name == cmd.name)
                return false;
            }
            commands8540.Add(cmd);
            break;
          case LVEmsGlobal.PoolAdding.KeepLatestOnly:
            for (int index = 0; index < commands8540.Count; ++index)
            {
              if (((LVEmsCommand) commands8540[index]).name == cmd.name)
              {
                ((LVEmsCommand) commands8540[index]).command = cmd.command;
                return true;
              }
            }
            commands8540.Add(cmd);
            break;
          case LVEmsGlobal.PoolAdding.addNoChk:
            commands8540.Add(cmd);
            break;
        }
        return true;
      }
    }

    public int PortCom8540
    {
      // The cast relies on InitModule8540 having created a GarmeTecPtsAcq, which happens only when
      // the mode is neither Simulated nor Virtual.
      set
      {
        portCom8540 = value;
        ((GarmeTecPtsAcq) acq8540).SetPortCom8540(value);
      }
    }

    public bool AcqOn
    {
      get
      {
        return acqOn;
      }
    }

    public int Module8540Index
    {
      get
      {
        return module8540Index;
      }
      set
      {
        module8540Index = value;
      }
    }

    public void SetConnectionMode(ModuleConnectionMode mode)
    {
      connectionMode = mode;
    }

    public ModuleConnectionMode GetConnectionMode()
    {
      return connectionMode;
    }

    /// <summary>
    /// Reads connectionMode and module8540Index as they stand, so both must be set before this
    /// call.
    /// </summary>
    public void InitModule8540()
    {
      if (connectionMode == ModuleConnectionMode.Simulated)
        acq8540 = new GarmeTecPtsSimulator(module8540Index);
      else if (connectionMode == ModuleConnectionMode.Virtual)
        acq8540 = new GarmeTecPtsVirtual(module8540Index);
      else
        acq8540 = new GarmeTecPtsAcq(LVEmsGlobal.Module.Mod8540, module8540Index);
    }

    private void Process8540()
    {
      int commandNo = -1;
      LVEmsGlobal.Module module = LVEmsGlobal.Module.Mod8540;
      int index = 0;
      waiting8540Bytes = 0;
      // Ends only when acquisition is off and the queue is empty, so commands queued before Stop
      // are still sent.
      while (acqOn || commands8540.Count > 0)
      {
        if (waiting8540Bytes > 0)
        {
          if (module == LVEmsGlobal.Module.Mod8540)
            this.ProcessCommand8540(commandNo, ref waiting8540Bytes);
        }
        else
        {
          lock (thisLock)
          {
            if (commands8540.Count > 0)
            {
              index = 0;
              if (index < commands8540.Count)
              {
                LVEmsCommand lvEmsCommand = (LVEmsCommand) commands8540[index];
                commandNo = (int) lvEmsCommand.name;
                // The command's length becomes the number of reply bytes to wait for. The next
                // pass then reads the reply instead of sending another command.
                waiting8540Bytes = lvEmsCommand.length;
                module = lvEmsCommand.module;
                if (module == LVEmsGlobal.Module.Mod8540)
                {
                  // With no module created, the command is not written but is still removed from
                  // the queue.
                  if (acq8540 != null)
                    acq8540.WriteAcq(lvEmsCommand);
                  commands8540.RemoveAt(index);
                }
              }
            }
          }
        }
        // The 10 ms pause spaces out the steps, so each pass does at most one send or one reply
        // read.
        Thread.Sleep(10);
      }
    }

    private bool ProcessCommand8540(int commandNo, ref int waitingBytes)
    {
      bool flag = true;
      switch (commandNo)
      {
        // Cmd8540GetData is the command handled as a data reply; any other reply count is discarded.
        case (int) LVEmsGlobal.Commands.Cmd8540GetData:
          flag = this.Process8540Data(ref waitingBytes);
          break;
        default:
          waitingBytes = 0;
          break;
      }
      return flag;
    }

    private bool Process8540Data(ref int nbBytes)
    {
      // A data reply is 4 bytes, matching the length that Ask8540data requests.
      byte[] dataInBytes = new byte[4];
      float[] data = new float[2];
      if (acq8540 != null && acq8540.ReadAcq(dataInBytes))
      {
        _8540Controller.ConvertData(dataInBytes, data);
        Transfer8540(data, LVAcqDataType.AcqData8540, false);
        nbBytes = 0;
        return true;
      }
      // A failed read, or no module to read from, also clears the wait so the loop does not
      // stall on one reply.
      nbBytes = 0;
      return false;
    }

    /// <summary>
    /// Copies the 4 bytes of each float in the machine's own byte order, giving 8 bytes for the two
    /// values. On a little-endian machine, 3.0f (0x40400000) becomes 00 00 40 40.
    /// </summary>
    private unsafe void Transfer8540(float[] data, LVAcqDataType type, bool polling)
    {
      byte[] bytes = new byte[8];
      int byteIndex = 0;
      for (int valueIndex = 0; valueIndex < 2; ++valueIndex)
      {
        float value = data[valueIndex];
        bytes[byteIndex++] = *((byte*) &value);
        bytes[byteIndex++] = ((byte*) &value)[1];
        bytes[byteIndex++] = ((byte*) &value)[2];
        bytes[byteIndex++] = ((byte*) &value)[3];
      }
      this.WriteBuffer(bytes, type);
    }

    /// <summary>
    /// Buffers are looked up by the data type's integer value. A null list means nothing is
    /// written, and each buffer found receives the full block.
    /// </summary>
    private void WriteBuffer(byte[] tempbuffer, LVAcqDataType dataType)
    {
      ArrayList bufferList = virtualBuffer.FindBuffers((int) dataType);
      if (bufferList == null)
        return;
      for (int index = 0; index < bufferList.Count; ++index)
        ((LVAcqDataBuffer) bufferList[index]).Write(tempbuffer, 0, tempbuffer.Length);
    }

    private bool IsEqual(byte[] a, byte[] b)
    {
      if (a == null || b == null || a.GetLength(0) != b.GetLength(0))
        return false;
      for (int index = 0; index < a.GetLength(0); ++index)
      {
        if (a[index] != b[index])
          return false;
      }
      return true;
    }
  }
}
