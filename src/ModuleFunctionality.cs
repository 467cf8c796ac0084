/*
 * Finds every member of a given module type and the feature indices each one is licensed for.
 * Members are probed by index from 0 upward, and the first index whose functionality read fails
 * ends the search. For each member found, every candidate feature index is combined with the
 * serial number, hashed, and compared against the 32 keys read from the module.
 */
using System.Collections.Generic;
using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.LVEmsDaiComm;

namespace RaltaLia.GarmeTec.Acq
{
    public class ModuleFunctionality
    {
        public static List<LVEmsFunctionality> GetModuleFunctionality(LVEmsGlobal.Module moduleType)
        {
            AcqWrapped aw;
            List<LVEmsFunctionality> list = new List<LVEmsFunctionality>();
            bool getFunctionalitySucceeded = true;
            int memberIndex = 0;

            LVEmsFunctionality functionality;
            uint trial;
            int j = 0;

            int keysCommand = 0, nbKeys = 0;
            // Module types not listed leave nbKeys at 0, so their members are still listed but
            // with no feature matched.
            switch (moduleType)
            {
                case LVEmsGlobal.Module.LVDAC_8960:
                    keysCommand = 8960;
                    nbKeys = 7;
                    break;
                case LVEmsGlobal.Module.MODULE_9063:
                    keysCommand = 9063;
                    nbKeys = 15;
                    break;
            }

            while (getFunctionalitySucceeded)
            {
                // A wrapper is made per member index and disposed at the end of each pass,
                // including the failing pass that ends the loop.
                aw = new AcqWrapped((int)moduleType, memberIndex, 1000);
                functionality = new LVEmsFunctionality();
                functionality.memberIndex = memberIndex;
                getFunctionalitySucceeded = aw.GetFunctionality(functionality.keys, keysCommand);
                if (getFunctionalitySucceeded)
                {
                    aw.GetModuleSerialNumber(ref functionality.serialNumber);
                    // −1 marks unused slots; matched feature indices fill from slot 0 in ascending
                    // order.
                    for (int i = 0; i < 32; ++i)
                        functionality.functionality[i] = -1;
                    j = 0;

                    for (int i = 0; i < nbKeys; ++i)
                    {
                        trial = Utils.formatSerialToUInt32(functionality.ExtractSerialNumber(), i);
                        for (int k = 0; k < 32; ++k)
                        {
                            // A feature index is recorded once for each key slot that matches, so
                            // a duplicated key records it twice.
                            if (functionality.keys[k] == Utils.hash32shiftmult(trial))
                            {
                                functionality.functionality[j] = i;
                                ++j;
                            }
                        }
                    }

                    list.Add(functionality);
                }
                ++memberIndex;
                aw.Dispose();
            }
            return list;
        }
    }
}
