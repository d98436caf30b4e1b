/*
 * Checks the sticker album's page layout, and the icon scene, where each tap plays the next of
 * Idle, Walk and Jump and key 2 replays the current one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StickerTests : Play
{
    [Fact]
    public void TheAlbumHas31PagesOfThreeCharactersInThreeActions()
    {
        Host.Load("StickerScene");
        Host.Frame();
        var maker = Object.FindObjectOfType<LuckyPanelMaker>();
        Assert.Equal(31, maker.transform.childCount);
        var panel = maker.transform.Find("Page2/Panel");
        Assert.Equal(9, panel.childCount);
        for (int i = 0; i < 9; i++)
        {
            var sticker = panel.GetChild(i);
            // A 3×3 grid: column i % 3 sits at x -300, 0 or 300, and row i / 3 lies 333 lower per
            // row from areaPanelHeight - 150. Each row holds one character, each column one
            // action.
            Assert.Equal(new Vector3(-300 + i % 3 * 300, maker.areaPanelHeight - 150 - i / 3 * 333), sticker.localPosition);
            Assert.Equal("Hamsto0" + (6 + i / 3) + "(Clone)", sticker.GetChild(0).name);
            Assert.Equal(Scenes.stickerActions[i % 3], sticker.GetComponentInChildren<Animator>().runtimeAnimatorController.name);
        }
    }

    [Fact]
    public void EachClickPlaysTheNextActionAndKeyTwoReplaysIt()
    {
        Host.Load("IconScene");
        var animator = Object.FindObjectOfType<IconController>().stickObject.GetComponent<Animator>();
        Host.Key(KeyCode.Alpha2);
        Assert.Equal("", animator.state);
        foreach (var action in new[] { "Idle", "Walk", "Jump", "Idle", "Walk" })
        {
            Host.Tap(new Vector3(100, 100));
            Assert.Equal(action, animator.state);
        }
        Host.Key(KeyCode.Alpha2);
        Assert.Equal("Walk", animator.state);
    }
}
