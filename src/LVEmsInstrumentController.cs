/*
 * Keeps an instrument's acquisition settings and packs them into command payloads for MODULE_9063.
 * Input count, samples per input and total time feed each other through setters, so sampleFreq is
 * recomputed whenever one of them changes. BuildAcqTable turns the settings into a 31-byte block.
 * Its timer bytes come from SetTimer, which splits 72,000,000 divided by the frequency into two
 * 16-bit factors using Factorize, FindOneFactor and IsPrime. The other builders encode input-range
 * relays and encoder resolution.
 */
using RaltaLia.GarmeTec;
using RaltaLia.GarmeTec.LVEmsCommon;
using System;

namespace RaltaLia.GarmeTec.Acq
{
  public class LVEmsInstrumentController
  {
    protected const int INIT_CTRL_LENGTH = 31;
    protected byte[] initCtrl = new byte[32];
    protected byte[] initCtrlPkt2 = new byte[32];
    protected LVEmsGlobal.Instrument instrument;
    /// <summary>
    /// For each of the 16 channel numbers, holds its position in inputs, or -1 when the channel is
    /// not enabled. SetInputList fills it.
    /// </summary>
    protected int[] inputIndexTable;
    protected int filtrationFactor = 1;
    protected bool filtration;
    protected LVAcqEmsDaiDataReceiver dataReceiver;
    private int nbSamplePerInput;
    private float sampleFreq;
    private int[] inputs;
    private int nbInput;
    private int nbSampleTotal;
    private float totalTime;
    private bool trigSlopePos = true;
    private bool trigHardware;
    private int trigLevel;
    private int trigDelay;
    private int trigSource;
    private bool sync;
    private bool peakDetect;
    private bool encoder;

    public LVEmsInstrumentController()
    {
      inputs = new int[16];
      inputIndexTable = new int[16];
    }

    public int NbInput
    {
      get
      {
        return nbInput;
      }
      // Negative counts are ignored. A change flows into NbSampleTotal, whose setter recomputes
      // sampleFreq. For example, 4 inputs × 1000 samples gives 4000 in total, and with a total
      // time of 2 the frequency becomes (4000 / 4) / 2 = 500.
      set
      {
        if (value < 0)
          return;
        nbInput = value;
        NbSampleTotal = nbInput * nbSamplePerInput;
      }
    }

    public int NbSampleTotal
    {
      get
      {
        return nbSampleTotal;
      }
      set
      {
        if (value < 0)
          return;
        nbSampleTotal = value;
        // With no total time or no inputs, the frequency keeps its old value. The per-input count
        // uses integer division, so 4001 samples over 4 inputs counts as 1000.
        if (totalTime == 0.0 || nbInput == 0)
          return;
        sampleFreq = (float) (nbSampleTotal / nbInput) / totalTime;
      }
    }

    public float SampleFreq
    {
      get
      {
        return sampleFreq;
      }
      set
      {
        if (value < 0.0)
          return;
        sampleFreq = value;
      }
    }

    /// <summary>
    /// Returns the field itself, so edits by a caller change what BuildAcqTable sends.
    /// </summary>
    public int[] GetInputs()
    {
      return inputs;
    }

    public int GetInput(int index)
    {
      if (index < 0 || index >= inputs.Length)
        return -1;
      return inputs[index];
    }

    public bool SetInput(int index, int input)
    {
      if (index < 0 || index >= inputs.GetLength(0))
        return false;
      inputs[index] = input;
      return true;
    }

    public bool Encoder
    {
      set
      {
        encoder = value;
      }
      get
      {
        return encoder;
      }
    }

    public int NbSamplePerInput
    {
      get
      {
        return nbSamplePerInput;
      }
      set
      {
        nbSamplePerInput = value;
        NbSampleTotal = nbInput * nbSamplePerInput;
      }
    }

    public bool Sync
    {
      get
      {
        return sync;
      }
      set
      {
        sync = value;
      }
    }

    public bool TrigHardware
    {
      get
      {
        return trigHardware;
      }
      set
      {
        trigHardware = value;
      }
    }

    public bool TrigSlopePos
    {
      get
      {
        return trigSlopePos;
      }
      set
      {
        trigSlopePos = value;
      }
    }

    public int TrigLevel
    {
      get
      {
        return trigLevel;
      }
      set
      {
        trigLevel = value;
      }
    }

    public int TrigDelay
    {
      get
      {
        return trigDelay;
      }
      set
      {
        if (value < 0)
          return;
        trigDelay = value;
      }
    }

    public int TrigSource
    {
      get
      {
        return trigSource;
      }
      set
      {
        if (value < 0)
          return;
        trigSource = value;
      }
    }

    public bool PeakDetect
    {
      get
      {
        return peakDetect;
      }
      set
      {
        peakDetect = value;
      }
    }

    /// <summary>
    /// Layout of the block: bytes 0-3 timer; 4 total samples / 256, truncated (4000 gives 15); 5
    /// input count; 6-21 the 16 channels; 22 zero; 23 flags (1 sync, 2 encoder, 4 hardware trigger,
    /// 8 positive slope, 16 peak detect); 24-25 trigger level and 26-27 trigger delay, high byte
    /// first; 28 trigger source; 29-30 peak count.
    /// </summary>
    public LVEmsCommand BuildAcqTable()
    {
      byte[] command = new byte[31];
      int peakCount = 0;
      if (peakDetect)
      {
        // With peak detect on, peakCount is 2 / sampleFreq × 10000, rounded, and the timer runs at
        // peakCount × sampleFreq / 2. At a sampleFreq of 1000 this gives 20, and 20 × 1000 / 2 =
        // 10000.
        float peakTime = 2f / sampleFreq * 10000f;
        peakCount = (int) Math.Round(peakTime);
        SetTimer(peakCount * sampleFreq / 2f, ref command);
      }
      else
        SetTimer(sampleFreq, ref command);
      command[4] = (byte) (nbSampleTotal / 256);
      if (encoder)
        ++command[4];
      command[5] = (byte) nbInput;
      if (encoder && nbInput == 0)
        ++command[5];
      for (int index = 0; index < inputs.GetLength(0); ++index)
        command[index + 6] = (byte) inputs[index];
      command[23] = 0;
      if (sync)
        command[23] |= 1;
      if (encoder)
        command[23] |= 2;
      if (trigHardware)
        command[23] |= 4;
      if (trigSlopePos)
        command[23] |= 8;
      if (peakDetect)
        command[23] |= 16;
      command[24] = (byte) (trigLevel >> 8);
      command[25] = (byte) trigLevel;
      command[26] = (byte) (trigDelay >> 8);
      command[27] = (byte) trigDelay;
      command[28] = (byte) trigSource;
      command[29] = (byte) (peakCount >> 8);
      command[30] = (byte) peakCount;
      return new LVEmsCommand() { name = LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS, command = command, length = 0, module = LVEmsGlobal.Module.MODULE_9063 };
    }

    public bool[] InputRangeELow()
    {
      bool[] lowRanges = new bool[4];
      for (int index = 0; index < 4; ++index)
        lowRanges[index] = dataReceiver.GetInputRangeE(index) == LVEmsGlobal.InputRangeE.MAX_150_V;
      return lowRanges;
    }

    public bool[] InputRangeILow()
    {
      bool[] lowRanges = new bool[4];
      for (int index = 0; index < 4; ++index)
        lowRanges[index] = dataReceiver.GetInputRangeI(index) == LVEmsGlobal.InputRangeI.INPUT_I_LOW;
      return lowRanges;
    }

    public LVEmsCommand BuildRelayTable(bool[] inputRangeELow, bool[] inputRangeILow)
    {
      byte[] relays = new byte[2]{ 0, 0 };
      for (int index = 0; index < 4; ++index)
      {
        if (inputRangeELow[index])
          relays[1] += (byte) (1 << index);
      }
      for (int index = 0; index < 4; ++index)
      {
        if (inputRangeILow[index])
          relays[1] += (byte) (1 << 4 + index);
      }
      return new LVEmsCommand() { name = LVEmsGlobal.Commands.CmdInputRange, command = relays, length = 0, module = LVEmsGlobal.Module.MODULE_9063 };
    }

    /// <summary>
    /// Uses the same command name as the relay table, with 1 in the first byte instead of 0. An
    /// enum value that is not listed leaves the code at 0, the same as PPR240.
    /// </summary>
    public LVEmsCommand BuildEncoderPPRTable(LVEmsGlobal.EncoderEnum value)
    {
      byte[] encoderCommand = new byte[2];
      encoderCommand[0] = 1;
      switch (value)
      {
        case LVEmsGlobal.EncoderEnum.PPR240:
          encoderCommand[1] = 0;
          break;
        case LVEmsGlobal.EncoderEnum.PPR480:
          encoderCommand[1] = 1;
          break;
        case LVEmsGlobal.EncoderEnum.PPR1000:
          encoderCommand[1] = 2;
          break;
        case LVEmsGlobal.EncoderEnum.PPR2000:
          encoderCommand[1] = 3;
          break;
      }
      return new LVEmsCommand() { name = LVEmsGlobal.Commands.CmdInputRange, command = encoderCommand, length = 0, module = LVEmsGlobal.Module.MODULE_9063 };
    }

    /// <summary>
    /// inputEnabled needs at least 16 entries. Channels 1 and 4 give inputs [1, 4], with
    /// inputIndexTable[1] = 0 and [4] = 1. With filtration and at most 8 channels, the list is
    /// repeated once, giving [1, 4, 1, 4] and NbInput 4. Without filtration, or with no channel
    /// enabled, filtrationFactor keeps its previous value.
    /// </summary>
    protected void SetInputList(bool[] inputEnabled)
    {
      int count = 0;
      for (int index = 0; index < 16; ++index)
      {
        inputIndexTable[index] = -1;
        if (inputEnabled[index])
        {
          inputIndexTable[index] = count;
          inputs[count] = (byte) index;
          ++count;
        }
      }
      NbInput = count;
      if (!filtration || count == 0)
        return;
      filtrationFactor = count * 2 > 16 ? 1 : 2;
      for (int copy = 0; copy < filtrationFactor - 1; ++copy)
      {
        for (int index = 0; index < count; ++index)
          inputs[count + copy * count + index] = inputs[index];
      }
      NbInput = filtrationFactor * count;
    }

    protected void SetTotalTime(float time)
    {
      totalTime = time;
      if (time == 0.0 || nbInput == 0)
        return;
      sampleFreq = (float) (nbSampleTotal / nbInput) / time;
    }

    /// <summary>
    /// A zero freq writes all four bytes as 0. Otherwise n = 72,000,000 / freq, rounded, is split
    /// into two factors. The smaller factor is sent as the prescaler, minus 1. For freq 1000, n =
    /// 72000 splits into 2 and 36000, giving bytes 00 01 8C A0, and (1 + 1) × 36000 = 72000.
    /// </summary>
    protected void SetTimer(float freq, ref byte[] initCmd)
    {
      int prescaler = 0;
      int divider = 0;
      if (freq != 0.0)
      {
        int n = (int) (7.2E+07f / freq + 0.5);
        Factorize(n, ref prescaler, ref divider);
        if (divider < prescaler)
        {
          int swap = prescaler;
          prescaler = divider;
          divider = swap;
        }
        --prescaler;
      }
      initCmd[0] = (byte) (prescaler >> 8);
      initCmd[1] = (byte) prescaler;
      initCmd[2] = (byte) (divider >> 8);
      initCmd[3] = (byte) divider;
    }

    /// <summary>
    /// While the remainder exceeds 65535, splits off one factor at a time and puts it into the
    /// larger product if that stays within 65535, otherwise into the smaller. The loop also stops
    /// when FindOneFactor returns 1 or the remainder itself. The remainder then goes into the
    /// smaller product. If either product still exceeds 65535, the split is retried with n - 1,
    /// which can step further down.
    /// </summary>
    protected void Factorize(int n, ref int fout1, ref int fout2)
    {
      int factor1 = 1;
      int factor2 = 1;
      int factor = 0;
      int rest = n;
      for (; rest > ushort.MaxValue && factor != 1 && factor != rest; rest /= factor)
      {
        factor = FindOneFactor(rest);
        if (factor1 > factor2)
        {
          if (factor1 * factor > ushort.MaxValue)
            factor2 *= factor;
          else
            factor1 *= factor;
        }
        else if (factor2 * factor > ushort.MaxValue)
          factor1 *= factor;
        else
          factor2 *= factor;
      }
      if (factor1 > factor2)
        factor2 *= rest;
      else
        factor1 *= rest;
      while (factor1 > ushort.MaxValue || factor2 > ushort.MaxValue)
        Factorize(n - 1, ref factor1, ref factor2);
      fout1 = factor1;
      fout2 = factor2;
    }

    /// <summary>
    /// Returns 2 for an even n, and the root when n is the square of a prime. Otherwise it uses
    /// Fermat's method: x rises from the first integer above √n and y from 0 until x² − y² = n.
    /// upper = 2x + 1 and lower = 2y + 1 are the steps between squares, and x − y is returned. For
    /// 15, 4² − 1² gives 3; for the prime 7, x = 4 and y = 3 give 1.
    /// </summary>
    private int FindOneFactor(int n)
    {
      if (n % 2 == 0)
        return 2;
      int root = (int) Math.Sqrt(n);
      if (root == Math.Sqrt(n))
      {
        if (IsPrime(root))
          return root;
        return FindOneFactor(root);
      }
      int start = root + 1;
      int upper = 2 * start + 1;
      int lower = 1;
      int difference = start * start - n;
      do
      {
        for (; difference < 0; upper += 2)
          difference += upper;
        for (; difference > 0; lower += 2)
          difference -= lower;
      }
      while (difference != 0);
      return (upper - lower) / 2;
    }

    /// <summary>
    /// A number below 3, or an even one, is prime only if it equals 2. Odd divisors are tried from
    /// 3, and the method returns true once the quotient drops below the divisor (7 / 3 = 2 &lt; 3).
    /// </summary>
    private bool IsPrime(int t)
    {
      if (t < 3 || t % 2 == 0)
        return t == 2;
      int divisor = 3;
      int remainder = 1;
      while (remainder != 0)
      {
        int quotient = t / divisor;
        remainder = t - quotient * divisor;
        if (quotient < divisor)
          return true;
        divisor += 2;
      }
      return false;
    }

    protected static object lockCmd = new object();
  }
}
