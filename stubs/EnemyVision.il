// Stand-in for the game's EnemyVision. It is IL because the plug-in's transpiler needs the
// compiler-made coroutine type <Vision>d__39, whose MoveNext keeps the EnemyVision in local 1 and
// the PlayerAvatar being checked in local 18: C# can neither name that type nor pin those slots.
.assembly extern System.Runtime { .publickeytoken = (B0 3F 5F 7F 11 D5 0A 3A) .ver 10:0:0:0 }
.assembly extern Stubs { }
.assembly EnemyVision { }

.class public EnemyVision extends [Stubs]UnityEngine.MonoBehaviour
{
  .field public float32 VisionDistance
  .field public float32 VisionDistanceClose
  .field public float32 VisionDistanceCloseCrouch
  // The players the host placed; each run of Vision checks every one of them.
  .field public class [Stubs]PlayerAvatar[] Players

  .method public specialname rtspecialname instance void .ctor()
  {
    ldarg.0
    call instance void [Stubs]UnityEngine.MonoBehaviour::.ctor()
    ret
  }

  .method public class [System.Runtime]System.Collections.IEnumerator Vision()
  {
    newobj instance void EnemyVision/'<Vision>d__39'::.ctor()
    dup
    ldarg.0
    stfld class EnemyVision EnemyVision/'<Vision>d__39'::'<>4__this'
    ret
  }

  .class nested private sealed '<Vision>d__39' extends [System.Runtime]System.Object
    implements [System.Runtime]System.Collections.IEnumerator
  {
    .field public class EnemyVision '<>4__this'

    .method public specialname rtspecialname instance void .ctor()
    {
      ldarg.0
      call instance void [System.Runtime]System.Object::.ctor()
      ret
    }

    .method public newslot virtual final instance object get_Current()
    {
      ldnull
      ret
    }

    .method public newslot virtual final instance void Reset()
    {
      ret
    }

    // One run: each player is seen within VisionDistance standing or VisionDistanceCloseCrouch
    // crouching, and seen close within VisionDistanceClose; then the coroutine ends.
    .method public newslot virtual final instance bool MoveNext()
    {
      .locals init (int32 index, class EnemyVision vision, float32 distance,
        int32, int32, int32, int32, int32, int32, int32, int32, int32, int32, int32, int32, int32, int32, int32,
        class [Stubs]PlayerAvatar player)
      ldarg.0
      ldfld class EnemyVision EnemyVision/'<Vision>d__39'::'<>4__this'
      stloc.1
      br.s NEXT
    LOOP:
      ldloc.1
      ldfld class [Stubs]PlayerAvatar[] EnemyVision::Players
      ldloc.0
      ldelem.ref
      stloc.s player
      ldloc.1
      ldfld class [Stubs]UnityEngine.Transform [Stubs]UnityEngine.Component::transform
      ldfld valuetype [Stubs]UnityEngine.Vector3 [Stubs]UnityEngine.Transform::position
      ldloc.s player
      ldfld class [Stubs]UnityEngine.Transform [Stubs]UnityEngine.Component::transform
      ldfld valuetype [Stubs]UnityEngine.Vector3 [Stubs]UnityEngine.Transform::position
      call float32 [Stubs]UnityEngine.Vector3::Distance(valuetype [Stubs]UnityEngine.Vector3, valuetype [Stubs]UnityEngine.Vector3)
      stloc.2
      ldloc.s player
      ldloc.s player
      ldfld bool [Stubs]PlayerAvatar::isCrouching
      brtrue.s CROUCH
      ldloc.1
      ldfld float32 EnemyVision::VisionDistance
      br.s SEEN
    CROUCH:
      ldloc.1
      ldfld float32 EnemyVision::VisionDistanceCloseCrouch
    SEEN:
      ldloc.2
      clt
      ldc.i4.0
      ceq
      stfld bool [Stubs]PlayerAvatar::seen
      ldloc.s player
      ldloc.1
      ldfld float32 EnemyVision::VisionDistanceClose
      ldloc.2
      clt
      ldc.i4.0
      ceq
      stfld bool [Stubs]PlayerAvatar::seenClose
      ldloc.0
      ldc.i4.1
      add
      stloc.0
    NEXT:
      ldloc.0
      ldloc.1
      ldfld class [Stubs]PlayerAvatar[] EnemyVision::Players
      ldlen
      conv.i4
      blt.s LOOP
      ldc.i4.0
      ret
    }
  }
}
