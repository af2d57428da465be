/*
 * A Flags enum of Windows process access-right bits meant for OR-combining. FULL_CONTROL,
 * 0x1FFFFF, includes every other listed bit.
 */
using System;

[Flags]
public enum ProcessRights : uint
{
    PROCESS_CREATE_THREAD = 0x2,
    PROCESS_QUERY_INFORMATION = 0x400,
    PROCESS_VM_OPERATION = 0x8,
    PROCESS_VM_READ = 0x10,
    PROCESS_VM_WRITE = 0x20,
    DELETE = 0x00010000,
    READ_CONTROL = 0x00020000,
    SYNCHRONIZE = 0x00100000,
    WRITE_DAC = 0x00040000,
    WRITE_OWNER = 0x00080000,
    FULL_CONTROL = 0x1FFFFF,
};
