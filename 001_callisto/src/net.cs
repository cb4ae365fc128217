/*
 * Declares shared networking types: an encrypted or unencrypted mode, a parameterless wait
 * callback, byte-valued opcodes for server-list UDP messages, and the orders in which a UDP server
 * list can be sorted.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace callisto {
    enum EncryptionMode { Encrypted, Unencrypted }

    public delegate void PleaseWaitDelegate();
    public enum UdpMessage: byte {
        OP_SERVERLIST_SENDINFO = 0x02,
        OP_SERVERLIST_ACKINFO = 0x03,
        OP_SERVERLIST_ADDIPS = 0x0B,
        OP_SERVERLIST_ACKIPS = 0x0C,
        OP_SERVERLIST_SENDNODES = 0x15,
        OP_SERVERLIST_ACKNODES = 0x16,
        OP_SERVERLIST_WANTCHECKFIREWALL = 0x1F,
        OP_SERVERLIST_READYTOCHECKFIREWALL = 0x20,
        OP_SERVERLIST_PROCEEDCHECKFIREWALL = 0x21,
        OP_SERVERLIST_CHECKFIREWALLBUSY = 0x22
    }
    public enum UdpSortMethod: byte { SortOldestContactedFirst = 0, SortMostRecentFirst = 1, SortMostAckedFirst = 2 }
}
