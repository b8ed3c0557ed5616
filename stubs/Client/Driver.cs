// Stand-in for the game client's entry component.
using UnityEngine;

public class Driver : MonoBehaviour
{
    void Awake()
    {
        Debug.Log("【Driver】游戏客户端已启动");
    }
}
