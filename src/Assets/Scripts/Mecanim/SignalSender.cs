// The footstep signal list that PlayerAnimatorControlNew keeps (it reads no member of it).
[System.Serializable]
public class SignalSender
{
}
