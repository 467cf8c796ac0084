/*
 * Turns requests for the 8540 module into LVEmsCommand objects and queues them on an
 * LV8540Receiver. The receiver's own thread sends them later, so every method here returns before
 * anything reaches the hardware. The controller stores the last function, power state, speed and
 * torque it was given. Set8540StartStop reads the stored function to choose a start or stop
 * command, so Set8540Function must be called first. Init8540 or Refresh8540 registers the
 * controller with the receiver, which then calls back into ConvertData to decode each data reply.
 */
using RaltaLia.GarmeTec;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
  public class LV8540Controller : LVEmsInstrumentController
  {
    /// <summary>
    /// Starts as Motor, so a start request sent before any Set8540Function call queues the
    /// motor-power start command.
    /// </summary>
    private LVEms8540.Function function = LVEms8540.Function.Motor;
    private LVEms8540.Power powerBtnState;
    private float torque;
    private float speed;
    private LV8540Receiver data8540Receiver;

    /// <summary>
    /// dr becomes the base class's dataReceiver, which the range queries use; dr2 is the queue that
    /// every 8540 command in this class goes to.
    /// </summary>
    public LV8540Controller(LVAcqEmsDaiDataReceiver dr, LV8540Receiver dr2)
    {
      instrument = LVEmsGlobal.Instrument.Instrument8540;
      dataReceiver = dr;
      data8540Receiver = dr2;
    }

    /// <summary>
    /// The shown receiver always appends with addNoChk and returns true, so this result never
    /// reports a refusal.
    /// </summary>
    public bool Start8540()
    {
      return data8540Receiver.AddCommand8540(new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540Start, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 }, LVEmsGlobal.PoolAdding.addNoChk);
    }

    public bool Close8540()
    {
      return data8540Receiver.AddCommand8540(new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540Close, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 }, LVEmsGlobal.PoolAdding.addNoChk);
    }

    /// <summary>
    /// The value is always stored. Only Dynamo gets its own command; every other function,
    /// DynamoMotor included, queues the motor command.
    /// </summary>
    public void Set8540Function(LVEms8540.Function value)
    {
      function = value;
      if (function == LVEms8540.Function.Dynamo)
      {
        data8540Receiver.AddCommand8540(new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540SetDynamo, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 }, LVEmsGlobal.PoolAdding.addNoChk);
      }
      else
      {
        data8540Receiver.AddCommand8540(new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540SetMotor, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 }, LVEmsGlobal.PoolAdding.addNoChk);
      }
    }

    public void Set8540StartStop(LVEms8540.Power value)
    {
      powerBtnState = value;
      if (powerBtnState == LVEms8540.Power.On)
      {
        if (function == LVEms8540.Function.Dynamo)
        {
          LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540StartDynamo, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 };
          data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
        else if (function == LVEms8540.Function.Motor)
        {
          LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540StartMotorPower, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 };
          data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
        else
        {
          // A function outside the three handled ones queues nothing on start. The stop branch
          // below still sends the motor stop for it.
          if (function != LVEms8540.Function.DynamoMotor)
            return;
          LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540StartDynamoMotorPower, command = new byte[0], length = 0, module = LVEmsGlobal.Module.Mod8540 };
          data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
      }
      else
      {
        if (function == LVEms8540.Function.Dynamo)
        {
          // Stop commands carry a one-byte payload of zero. length stays 0 because the receiver
          // waits for no reply.
          LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540StopDynamo, command = new byte[1], length = 0, module = LVEmsGlobal.Module.Mod8540 };
          cmd.command[0] = 0;
          data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
        else
        {
          LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540StopMotorPower, command = new byte[1], length = 0, module = LVEmsGlobal.Module.Mod8540 };
          cmd.command[0] = 0;
          data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
        }
      }
    }

    public void Set8540Speed(float value)
    {
      speed = value;
      // Utils.ConvertFloatInTwoBytes fills the two payload bytes. A length of 0 means the receiver
      // does not wait for a reply after sending.
      LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540SetSpeed, command = new byte[2], length = 0, module = LVEmsGlobal.Module.Mod8540 };
      Utils.ConvertFloatInTwoBytes(speed, ref cmd.command[0], ref cmd.command[1]);
      data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
    }

    public void Set8540Torque(float value)
    {
      torque = value;
      LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540SetTorque, command = new byte[2], length = 0, module = LVEmsGlobal.Module.Mod8540 };
      Utils.ConvertFloatInTwoBytes(torque, ref cmd.command[0], ref cmd.command[1]);
      data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.addNoChk);
    }

    /// <summary>
    /// Re-registers this controller before asking, so the reply is decoded here even if another
    /// controller was registered last.
    /// </summary>
    public void Refresh8540()
    {
      data8540Receiver.Set8540Controller(this);
      this.Ask8540data();
    }

    /// <summary>
    /// Must run before the first data reply is handled, because the receiver's thread calls
    /// ConvertData on the registered controller.
    /// </summary>
    public void Init8540()
    {
      data8540Receiver.Set8540Controller(this);
    }

    public void ConvertData(byte[] data, float[] realData)
    {
      // Bytes 0-1 form a big-endian signed 16-bit value: 0xFF,0xFE gives 65534, which the cast to
      // short turns into -2. Bytes 2-3 are unsigned and divided by 100: 0x01,0x2C gives 300,
      // stored as 3.0. data needs at least 4 entries and realData at least 2.
      realData[0] = (float) (short) (data[0] * 256 + data[1]);
      realData[1] = (float) (data[2] * 256 + data[3]) / 100f;
    }

    private bool Ask8540data()
    {
      // Expects a 4-byte reply; ADD_PERSISTANT keeps a second identical data request from queueing
      // while one is still waiting.
      LVEmsCommand cmd = new LVEmsCommand() { name = LVEmsGlobal.Commands.Cmd8540GetData, command = new byte[0], length = 4, module = LVEmsGlobal.Module.Mod8540 };
      return data8540Receiver.AddCommand8540(cmd, LVEmsGlobal.PoolAdding.ADD_PERSISTANT);
    }
  }
}
