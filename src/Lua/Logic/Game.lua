-- 游戏入口：C#调用的函数
Game = {}
AndroidManager = {}
Network = {}

function Game.Start()
    print("Game.Start")
end

function Game.ShowLoad()
    print("Game.ShowLoad")
    GameManager:SetPreLoadTips(0, 1)
end

function Game.PrepareLoad()
    print("Game.PrepareLoad")
    GameManager:SetPreLoadTips(1, 1)
    GameManager:PrepareEnd()
end

function Game.QuitGame()
    print("Game.QuitGame")
    Application.Quit()
end

function Game.OnApplicationPause(pause)
    print("Game.OnApplicationPause " .. tostring(pause))
end

function AndroidManager.ReceiveMsg(msg)
    print("AndroidManager.ReceiveMsg " .. msg)
end

function Network.OnSocket(id, data)
    print("Network.OnSocket " .. tostring(id) .. " " .. tostring(data))
end
