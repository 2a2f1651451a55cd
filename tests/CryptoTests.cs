using UnityEngine;
using Xunit;

public class CryptoTests
{
    [Fact]
    public void DrawnCardDecryptsWithTheKeyTheOtherPlayerSendsForThatTurn()
    {
        cryptoHandler drawer = new GameObject("drawer").AddComponent<cryptoHandler>();
        cryptoHandler other = new GameObject("other").AddComponent<cryptoHandler>();
        drawer.hdb[3] = 0x5A;
        // The drawer's card 17 of turn 3, hidden in the key that the other player holds for its turn 2.
        other.hdb_key_other[3 + 34] = (byte)(0x5A ^ 17);
        Assert.Equal(17, drawer.decryptCard(3, other.getHDB_key(2)));
        // Turns up to 79 have a key slot, even past the 75 key bytes the server sends.
        Assert.Equal(0, other.getHDB_key(79));
    }
}
