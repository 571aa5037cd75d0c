/*
 * Checks four small Unity components by adding each to a fresh GameObject and driving its
 * callbacks with SendMessage or DestroyImmediate. The cases are LockComponent's hide flags,
 * GUIHook's OnDraw event, MissingPrefab's destroy callback and ksNote's static NoteList.
 */
using UnityEngine;
using VALSANO.SceneFusion.Client;
using Xunit;

public class EngineComponentTests
{
    [Fact]
    public void LockMakesItsObjectNotEditableUntilDestroyed()
    {
        var gameObject = new GameObject { hideFlags = HideFlags.DontSaveInBuild };
        LockComponent lockComponent = gameObject.AddComponent<LockComponent>();
        // Adding the lock ORs NotEditable into the object's existing flags, and the lock itself is
        // hidden in the inspector while carrying DontSaveInBuild.
        Assert.Equal(HideFlags.DontSaveInBuild | HideFlags.NotEditable, gameObject.hideFlags);
        Assert.Equal(HideFlags.HideInInspector | HideFlags.DontSaveInBuild, lockComponent.hideFlags);

        Object.DestroyImmediate(lockComponent);
        // Destroying the lock clears only NotEditable and leaves the other flags on the object.
        Assert.Equal(HideFlags.DontSaveInBuild, gameObject.hideFlags);
    }

    [Fact]
    public void GuiHookForwardsEachOnGui()
    {
        var gameObject = new GameObject();
        GUIHook hook = gameObject.AddComponent<GUIHook>();
        // OnGUI with no subscriber must not throw.
        gameObject.SendMessage("OnGUI"); // no subscriber yet
        int draws = 0;
        hook.OnDraw += () => draws++;
        gameObject.SendMessage("OnGUI");
        gameObject.SendMessage("OnGUI");
        Assert.Equal(2, draws);
    }

    [Fact]
    public void MissingPrefabReportsItsDestruction()
    {
        MissingPrefab prefab = new GameObject().AddComponent<MissingPrefab>();
        MissingPrefab destroyed = null;
        prefab.DestroyCallback = script => destroyed = script;
        Object.DestroyImmediate(prefab);
        Assert.Same(prefab, destroyed);

        // Destroying with DestroyCallback unset must also not throw.
        Object.DestroyImmediate(new GameObject().AddComponent<MissingPrefab>()); // no callback
    }

    [Fact]
    public void NotesJoinTheListOnceAndLeaveWhenDestroyed()
    {
        var gameObject = new GameObject();
        int count = ksNote.NoteList.Count;
        ksNote note = gameObject.AddComponent<ksNote>();
        // Even with an explicit OnEnable after AddComponent, the count rises by only one, so a
        // note is listed once.
        gameObject.SendMessage("OnEnable");
        Assert.Equal(count + 1, ksNote.NoteList.Count);
        Assert.True(ksNote.NoteList.Contains(note));

        Object.DestroyImmediate(note);
        Assert.False(ksNote.NoteList.Contains(note));
        Assert.Equal(count, ksNote.NoteList.Count);
    }
}
