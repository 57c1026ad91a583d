/*
 * A collectible that unlocks a playlist song when an object on an allowed layer enters its
 * trigger. It plays a sound, marks the song unlocked, makes the song's options-menu button
 * interactable, notifies the adventure if there is one, spawns an effect and hides itself.
 */
using UnityEngine;

public class WQuatadexSongPickup : MonoBehaviour
{
    public GameObject visual;
    public SphereCollider hitbox;
    public LayerMask gettableBy;

    public WSoundEffect pickupSound;
    public GameObject pickupEffect;

    public int songNum;

    /// <summary>
    /// Hides a pickup whose song is already unlocked, so a collected song does not show up again.
    /// WQuatadexSceneLevel.SongCheck runs this on every pickup.
    /// </summary>
    public void UnlockCheck()
    {
        if (WGame.game.sound.music.playlist.playlist[songNum].unlocked)
        {
            Disable();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (WGameStuff.IsInLayerMask(other.gameObject.layer, gettableBy))
        {
            Get();
        }
    }

    private void Get()
    {
        WAudio.PlaySound(pickupSound, null);
        WGame.game.sound.music.playlist.playlist[songNum].unlocked = true;
        WGame.game.stuff.optionsMenu.menus.sound.songButtons[songNum].interactable = true;

        if (WGame.game.stuff.system.adventure != null)
        {
            WGame.game.stuff.system.adventure.NewSong();
        }

        Instantiate(pickupEffect, transform.position, transform.rotation);

        Disable();
    }

    private void Disable()
    {
        hitbox.gameObject.SetActive(false);
        visual.SetActive(false);
        gameObject.SetActive(false);
    }
}
