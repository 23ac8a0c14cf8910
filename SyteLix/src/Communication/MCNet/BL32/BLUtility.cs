/*
 * Asks the bootloader for its memory layout with MemorySizeCommand requests, one for the internal
 * and one for the external location of each memory type, all sent through ProcessCommand.
 * GetRAMMemory keeps only the single largest RAM area from both answers, which FreeRAMBlockAddress
 * and FreeRAMBlockSize then report. GetFlashMemory keeps every flash area in memoryAreaList and
 * numbers them for FlashMemory. Both methods change the stored values only after both requests
 * have succeeded, so a failed call leaves the earlier results in place.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SyteLix.Collections;
using NLog;

namespace SyteLix.Communication.MCNet.BL32
{
    public class BLUtility
    {
        IMCNetClient client;
        uint freeRAMStartAddress;
        uint freeRAMSize;

        /// <summary>
        /// Filled by GetFlashMemory, with the internal areas first and then the external ones.
        /// </summary>
        List<MemoryArea> memoryAreaList;

        public BLUtility(IMCNetClient client)
        {
            this.client = client;
            this.memoryAreaList = new List<SyteLix.Collections.MemoryArea>();
        }

        /// <summary>
        /// Liefert die Anfangsadresse des größten freien Arbeitsspeichers zurück.
        /// </summary>
        public uint FreeRAMBlockAddress
        {
            get { return freeRAMStartAddress; }
        }

        /// <summary>
        /// Liefert die Größe des größten freien Arbeitsspeichers zurück.
        /// </summary>
        public uint FreeRAMBlockSize
        {
            get { return freeRAMSize; }
        }

       
        public MemoryArea[] FlashMemory
        {
            get
            {
                // Returns a new array on each read, but the MemoryArea objects in it are the same
                // ones the list holds.
                return memoryAreaList.ToArray() ;
            }
        }

        public bool GetRAMMemory()
        {
            bool retVal = false;
            MemorySizeCommand intCommand = new MemorySizeCommand();
            MemorySizeCommand extCommand = new MemorySizeCommand();

            intCommand.Type = MemorySizeCommand.MemoryType.RAM;
            intCommand.Location = MemorySizeCommand.MemoryLocation.INTERN;
            if (!ProcessCommand(intCommand))
                return false;
            if (intCommand.Status != MCNetCommandStatus.OK)
                return false;

            extCommand.Type = MemorySizeCommand.MemoryType.RAM;
            extCommand.Location = MemorySizeCommand.MemoryLocation.EXTERN;
            if (!ProcessCommand(extCommand))
                return false;
            // An external status of INVALID_MEMORY_TYPE is accepted alongside OK. Any other status
            // ends the call with false before the stored values are reset.
            if ((extCommand.Status != MCNetCommandStatus.INVALID_MEMORY_TYPE) &&
                (extCommand.Status != MCNetCommandStatus.OK))
                return false;

            freeRAMStartAddress = 0;
            freeRAMSize = 0;

            foreach (MemoryArea area in intCommand.MemorySectionList)
            {
                // The strict comparison keeps the first area of the largest size, so an internal
                // area wins over an external one of equal size. For example, internal 4096 and
                // 8192 with external 8192 keeps the internal 8192 block. Because freeRAMSize
                // starts at zero, retVal becomes true only if some area has a non-zero size.
                if (area.Size > freeRAMSize)
                {
                    retVal = true;
                    freeRAMStartAddress = area.StartAddress;
                    freeRAMSize = area.Size;
                }
            }

            foreach (MemoryArea area in extCommand.MemorySectionList)
            {
                if (area.Size > freeRAMSize)
                {
                    retVal = true;
                    freeRAMStartAddress = area.StartAddress;
                    freeRAMSize = area.Size;
                }
            }

            return retVal;
        }

        public bool GetFlashMemory()
        {
            MemorySizeCommand intCommand = new MemorySizeCommand();
            MemorySizeCommand extCommand = new MemorySizeCommand();

            intCommand.Type = MemorySizeCommand.MemoryType.FLASH;
            intCommand.Location = MemorySizeCommand.MemoryLocation.INTERN;
            if (!ProcessCommand(intCommand))
                return false;
            if (intCommand.Status != MCNetCommandStatus.OK)
                return false;

            extCommand.Type = MemorySizeCommand.MemoryType.FLASH;
            extCommand.Location = MemorySizeCommand.MemoryLocation.EXTERN;
            if (!ProcessCommand(extCommand))
                return false;
            if ((extCommand.Status != MCNetCommandStatus.INVALID_MEMORY_TYPE) &&
                (extCommand.Status != MCNetCommandStatus.OK))
                return false;

            memoryAreaList.Clear();
            foreach (MemoryArea area in intCommand.MemorySectionList)
            {
                memoryAreaList.Add(area);
            }

            foreach (MemoryArea area in extCommand.MemorySectionList)
            {
                memoryAreaList.Add(area);
            }

            // Overwrites AreaNumber on the listed objects with their index, 0 to Count - 1,
            // replacing whatever the device answer held.
            for (int i = 0; i < memoryAreaList.Count; i++)
            {
                memoryAreaList[i].AreaNumber = i;
            }


            return (memoryAreaList.Count > 0);
        }

        /// <summary>
        /// Sets the command once and tries up to three times, waiting one second and reconnecting
        /// after each failed try. A failed reconnect ends the attempts at once. True means only
        /// that the client got through, so callers check the command's own Status afterwards.
        /// </summary>
        private bool ProcessCommand(IInstructionSet command)
        {
            client.SetCommand(command);

            for (int i = 0; i < 3; i++)
            {
                client.ProcessCommand();

                if (client.Status == MCNetClientStatus.OK)
                    return true;

                Thread.Sleep(1000);
                if (client.Connect() != MCNetClientStatus.OK)
                    return false;
            }

            return false;
        }


    }
}
