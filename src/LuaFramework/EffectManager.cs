/*
 * Loads effect prefabs from asset bundles through ResManager, makes the requested number of copies
 * once loading finishes, and hands the copies to a Lua function, optionally with a Lua table. Each
 * copy is set up before it is handed over: it may get ParticleAutoDestruction, it gets a
 * ResGCBehaviour that records its bundle name, and its shader is refreshed. Battle effects go to
 * the "Battle" layer and are skipped while the battle effect layer is inactive. UI effects are
 * parented, sorted and scaled to the canvas. The helper methods change the sorting order, speed or
 * start size of every particle system under an object, and DisposeEffect destroys a copy and
 * unloads its bundle.
 */
using Bases;
using System;
using UnityEngine;
using LuaInterface;
namespace LuaFramework
{
    public class EffectManager : Manager
    {
        public EffectManager() : base() { }
        /// <summary>
        /// Work happens in the load callback, not on return. Nothing is created when loading yields
        /// no objects, when the first object is not a GameObject, when luaFun is null or when the
        /// effect layer is inactive. With no callback, no copies are made at all. A count of 0
        /// passes an empty array.
        /// </summary>
        public void CreateEffect(string abName, string assetName, LuaFunction luaFun = null, LuaTable luat = null, int count = 1)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                assetName = abName;
            }
            // Only the bundle name is lowercased, so "Fx_Hit" with no asset name loads asset
            // "Fx_Hit" from bundle "fx_hit".
            abName = abName.ToLower();
            ResManager.LoadPrefab(abName, assetName, delegate(UnityEngine.Object[] objs)
            {
                if (objs == null || objs.Length == 0)
                {
                    return;
                }
                GameObject prefab = objs[0] as GameObject;
                // Because this returns when luaFun is null, the luaFun check further down is
                // always true at that point.
                if (prefab == null || luaFun == null)
                {
                    return;
                }
                if (BattleManager.GetEffectLayer().gameObject.activeSelf == false) { return; }
                GameObject[] go = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    GameObject effect = GameObject.Instantiate(prefab);
                    effect.name = assetName;
                    AnimtorTimeCtrl animtorTimeCtrl = effect.GetComponent<AnimtorTimeCtrl>();
                    // Effects that carry an AnimtorTimeCtrl get no ParticleAutoDestruction and
                    // must be removed some other way, for example by DisposeEffect.
                    if (animtorTimeCtrl == null)
                    {
                        effect.AddComponent<ParticleAutoDestruction>();
                    }
                    ResGCBehaviour goGc = effect.AddComponent<ResGCBehaviour>();
                    goGc.abName = abName;
                    Util.SetChildLayer(effect, "Battle");
                    Util.RefreshShader(effect);
                    go[i] = effect;
                }

                if (luaFun != null)
                {
                    if (luat != null)
                    {
                        luaFun.Call<GameObject[], LuaTable>(go, luat);
                    }
                    else
                    {
                        luaFun.Call<GameObject[]>(go);
                    }
                }
            });
        }

        /// <summary>
        /// The name is used as the asset name and, lowercased, as the bundle name. Unlike
        /// CreateEffect, this makes the copies even when luaFun is null, and it passes luat to Lua
        /// even when luat is null.
        /// </summary>
        public void CreateUIEffect(string name, GameObject parent, LuaFunction luaFun = null, LuaTable luat = null, int count = 1)
        {
            string assetName = name;
            string abName = name.ToLower();
            ResManager.LoadPrefab(abName, assetName, delegate(UnityEngine.Object[] objs)
            {
                if (objs == null || objs.Length == 0)
                {
                    return;
                }
                GameObject prefab = objs[0] as GameObject;
                if (prefab == null)
                {
                    return;
                }
                GameObject[] go = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    GameObject effect = GameObject.Instantiate(prefab);
                    effect.name = assetName;
                    UVTextureAnimator uvAnimator = effect.GetComponentInChildren<UVTextureAnimator>();
                    if (uvAnimator == null)
                    {
                        effect.AddComponent<ParticleAutoDestruction>();
                    }
                    ResGCBehaviour goGc = effect.AddComponent<ResGCBehaviour>();
                    goGc.abName = abName;
                    // Copies take the layer of their parent. They get sorting order 4 under
                    // "Forward" and 2 under "UI", and any other layer leaves the order untouched.
                    // Without a parent, the copy stays at the scene root on its prefab layer.
                    if (parent != null)
                    {
                        Util.SetChildLayer(effect, LayerMask.LayerToName(parent.layer));
                        effect.transform.SetParent(parent.transform);
                        if (LayerMask.LayerToName(parent.layer) == "Forward")
                        {
                            SetParticleSystemSortLayer(effect, 4);
                        }
                        else if (LayerMask.LayerToName(parent.layer) == "UI")
                        {
                            SetParticleSystemSortLayer(effect, 2);
                        }
                    }
                    // The scale is reset after parenting because SetParent keeps world scale by
                    // default, which would leave the copy scaled by the inverse of the parent's
                    // scale.
                    effect.transform.localScale =new Vector3(1,1,1);
                    Util.RefreshShader(effect);
                    // The factor is AppConst.GAME_HEIGHT divided by Util.CanvasHeight, and it is
                    // applied to each copy's start sizes. For example, a factor of 0.5 halves
                    // every constant start size.
                    ResetSize(effect, AppConst.GAME_HEIGHT / Util.CanvasHeight);
                    go[i] = effect;
                }


                if (luaFun != null)
                {
                    luaFun.Call<GameObject[], LuaTable>(go, luat);
                }
            });
        }

        /// <summary>
        /// Sets the same sortingOrder on every ParticleSystemRenderer under each particle system.
        /// Renderers of nested systems are reached more than once, but they always get the same
        /// value.
        /// </summary>
        public void SetParticleSystemSortLayer(GameObject go, int layer)
        {
            
            var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                var parRenderer = particleSystems[i].GetComponentsInChildren<ParticleSystemRenderer>();
                for (int j = 0; j < parRenderer.Length; j++)
                {
                    parRenderer[j].sortingOrder = layer;
                }
            }
        }

        public void ResetSpeed(GameObject go, float speed)
        {
            var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // MainModule is a struct that writes through to its particle system, so assigning
                // on this local copy takes effect without storing it back.
                ParticleSystem.MainModule main = particleSystems[i].main;
                main.simulationSpeed = speed;
            }
        }

        public void ResetSize(GameObject go, float t)
        {
            var particleSystems = go.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem.MainModule main = particleSystems[i].main;
                // MinMaxCurve is a plain value copy, so it must be assigned back to startSize.
                // Only constant and constantMin are scaled, so curve-based start sizes keep their
                // multiplier.
                ParticleSystem.MinMaxCurve minMaxCurve = main.startSize;
                minMaxCurve.constant *= t;
                minMaxCurve.constantMin *= t;
                main.startSize = minMaxCurve;
            }
        }

        /// <summary>
        /// The bundle is unloaded by its lowercased name whether or not an effect was passed. The
        /// name must not be null, because ToLower is called on it.
        /// </summary>
        public void DisposeEffect(string name,GameObject effect)
        {
            if (effect != null)
            {
                GameObject.Destroy(effect);
            }
            var abName = name.ToLower();
            ResManager.UnloadAssetBundle(abName, false);
        }
    }
}
