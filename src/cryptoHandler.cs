/*
 * Turns the game's life, mana, hand and field contents into a compact byte array, and rebuilds
 * those lists from such an array. It also holds the byte tables used to mask and unmask drawn card
 * ids. initializeState must run first with the gameController whose lists are read and written,
 * and serializeState refuses until it has. deserializeState checks the whole array with
 * isValidState, resolving each id against UR.CH.cards, before it writes anything. turnController
 * reads a key byte per turn through getHDB_key when ending its turn, and unmasks a received byte
 * through decryptCard.
 */
using System.Security.Cryptography;
using System.Linq;

using UnityEngine;

using System;

public class cryptoHandler : MonoBehaviour
{
    SHA256 sha256_player, sha256_enemy;
    [Header("Key and Cards")]
    public byte[] hdb_key_other;
    public byte[] hdb;
    gameController gController;
    bool initialized = false;

    public void initializeState(gameController gCon) {
        // Only the first controller is kept; later calls leave both the stored controller and the
        // flag unchanged.
        if(gController == null) {
            gController = gCon;
            initialized = true;
        }
    }

    public byte[] serializeState() {
        if(!initialized){
            UR.debugError("State has not been initialized");
            return null;
        }

        // Each card is stored as its cId cast to a byte, so only the low eight bits survive, and
        // an id of 0xFF would read back as a section end.
        byte[] pHand = gController.getHandList(true).Select(cH => (byte) cH.GetComponent<CardHand>().cGenRef.cId).ToArray();
        // The enemy's face-down card backs have no CardHand and are left out.
        byte[] eHand = gController.getHandList(false).Where(cH => cH.GetComponent<CardHand>() != null).Select(cH => (byte) cH.GetComponent<CardHand>().cGenRef.cId).ToArray();
        
        byte[] pField = gController.getFieldList(true).Select(cF => (byte) cF.GetComponent<CardField>().cGenRef.cId).ToArray();
        byte[] eField = gController.getFieldList(false).Select(cF => (byte) cF.GetComponent<CardField>().cGenRef.cId).ToArray();
            
        // Layout is four bytes of life and mana, then four sections of card ids, each closed by
        // 0xFF. With no cards anywhere the result is eight bytes: the four values followed by four
        // 0xFF bytes.
        int count = 4;
        byte[] serState = new byte[count + pHand.Length + 1 + eHand.Length + 1 + pField.Length + 1 
            + eField.Length + 1];
        //Life and Mana
        serState[0] = (byte) gController.lifePlayer;
        serState[1] = (byte) gController.lifeEnemy;
        serState[2] = (byte) gController.manaPlayer;
        serState[3] = (byte) gController.manaEnemy;
        //Hand Pl
        Array.Copy(pHand, 0, serState, count, pHand.Length);
        count += (pHand.Length + 1);
        serState[count-1] = 0xFF;
        //Hand En
        Array.Copy(eHand, 0, serState, count, eHand.Length);
        count += (eHand.Length + 1);
        serState[count-1] = 0xFF;
        //Field Pl
        Array.Copy(pField, 0, serState, count, pField.Length);
        count += (pField.Length + 1);
        serState[count-1] = 0xFF;
        //Field En
        Array.Copy(eField, 0, serState, count, eField.Length);
        // The last section adds no extra slot, so its terminator goes at count itself, which is
        // the final index of the array.
        count += eField.Length;
        serState[count] = 0xFF;

        return serState;
    }

    /// <summary>
    /// Each list is replaced by its section; an empty section empties the local list.
    /// </summary>
    public void deserializeState(byte[] info) {
        // Validation runs before any write, so a rejected array leaves life, mana and every list
        // untouched.
        if(!isValidState(info)) {
            UR.debugError("Received state is malformed");
            return;
        }

        //0-4 => Life and Mana
        gController.lifePlayer = info[0];
        gController.lifeEnemy = info[1];
        gController.manaPlayer = info[2];
        gController.manaEnemy = info[3];

        // A seven-byte array passes validation without any section check, so only life and mana
        // are updated and every list keeps its contents.
        if(info.Length == 7) {
            return;
        }

        //Hand Pl
        int count = 4;
        // Clearing before refilling makes each list match its section exactly, and the loop stops
        // at the 0xFF that isValidState confirmed is present.
        gController.getHandList(true).Clear();
        while(info[count] != 0xFF) {
            gController.getHandList(true).AddLast(
                UR.CH.cards[info[count]].GetComponent<CardGeneral>().cHandRef.gameObject
            );
            count++;
        }
        count++;
        //Hand En
        gController.getHandList(false).Clear();
        while(info[count] != 0xFF) {
            gController.getHandList(false).AddLast(
                UR.CH.cards[info[count]].GetComponent<CardGeneral>().cHandRef.gameObject
            );
            count++;
        }
        count++;
        //Field Pl
        gController.getFieldList(true).Clear();
        while(info[count] != 0xFF) {
            gController.getFieldList(true).AddLast(
                UR.CH.cards[info[count]].GetComponent<CardGeneral>().cFieldRef.gameObject
            );
            count++;
        }
        count++;
        //Field En
        gController.getFieldList(false).Clear();
        while(info[count] != 0xFF) {
            gController.getFieldList(false).AddLast(
                UR.CH.cards[info[count]].GetComponent<CardGeneral>().cFieldRef.gameObject
            );
            count++;
        }
    }

    /// <summary>
    /// Walks the four sections in order and requires each one to end in 0xFF before the array ends.
    /// Each id must index a non-null entry of UR.CH.cards, and ElementAtOrDefault gives null for an
    /// id past the end, so that fails too. Bytes after the fourth terminator are ignored.
    /// </summary>
    private bool isValidState(byte[] info) {
        if(info == null || info.Length < 4) {
            return false;
        }
        if(info.Length == 7) {
            return true;
        }
        int count = 4;
        for(int section = 0; section < 4; section++) {
            while(count < info.Length && info[count] != 0xFF) {
                if(UR.CH.cards.ElementAtOrDefault(info[count]) == null) {
                    return false;
                }
                count++;
            }
            if(count >= info.Length) {
                return false;
            }
            count++;
        }
        return true;
    }

    void Awake()
    {
        // A key slot for every turn below 80, at the turn plus 35 (see getHDB_key).
        hdb_key_other = new byte[80 + 35];
        // One byte per turn index from 0 to 79, read directly by turn in decryptCard.
        hdb = new byte[80];

        sha256_player = SHA256.Create();
    }

    public int decryptCard(int count, byte keyByte) {
        // Unmasks by XOR, so applying the same key byte twice gives back the original; for example
        // 0x2A ^ 0x0F is 0x25, and 0x25 ^ 0x0F is 0x2A. count must lie in 0 to 79.
        return hdb[count] ^ keyByte;
    }

    public byte getHDB_key(int count) {
        // Reads the slot at count plus 35, so turn 0 maps to index 35 and turn 79 to index 114,
        // the last slot.
        return hdb_key_other[count+40-5];
    }

}
