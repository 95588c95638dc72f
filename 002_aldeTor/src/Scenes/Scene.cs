/*
 * Loads, saves and instantiates the actors of a scene stored as a directory tree. Load reads each
 * actor's key/value text file from the actors folder and its subfolders into SceneActor entries
 * keyed by lowercased file name, with the subfolder name as the actor's group, then loads the
 * script assets of the matching scripts folders into the given AssetBank. Save writes that layout
 * back out. CreateSceneActor turns an entry from a scene object's asset into a live GameObject
 * under the scene or its group, adding script, velocity, animation and collision kids as
 * configured, and FindSceneActor searches those same two places.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Reflection;

using aldeTor.Helpers;
using aldeTor.Assets;
using aldeTor.GameObjects;

namespace aldeTor.Scenes
{
    public class Scene
    {
        public string name;
        /// <summary>
        /// Actor configurations keyed by lowercased file name; a later file with the same name
        /// replaces an earlier one, also across group folders.
        /// </summary>
        public Dictionary<string, SceneActor> actors;

        public Scene()
        {
            name = "scene";
            actors = new Dictionary<string, SceneActor>();
        }

        private void LoadActors(string path)
        {
            string[] files;
            Dictionary<string, string> kv;
            string group;
            int i, count;

            // The folder name becomes the group of every actor in it, except the top-level
            // "actors" folder, whose actors get the empty group; for example ".../actors/enemies"
            // gives group "enemies".
            group = Path.GetFileNameWithoutExtension(path).ToLower();

            if (group.Equals("actors"))
                group = "";

            files = Directory.GetFiles(path);
            count = files.GetLength(0);
            SceneActor actor;
            for (i = 0; i < count; i++)
            {
                if (FileHelpers.IsDir(files[i]))
                    continue;

                kv = null;
                FileHelpers.LoadKeyValuePairs(files[i], "=", ref kv);

                // A file that yields no key/value pairs produces no actor.
                if (kv != null)
                {
                    actor = new SceneActor();

                    // set the scripts object container, and class members
                    ObjHelpers.KeyValuePairsToObjFields(kv, actor);

                    // remove the class members, the remaining is the created object's members container
                    foreach (FieldInfo fi in typeof(SceneActor).GetFields())
                        kv.Remove(fi.Name);

                    // The keys left over, including any that match no field at all, stay as raw
                    // strings and are applied to the created GameObject by CreateSceneActor.
                    actor.object_fields = kv;
                    actor.name = Path.GetFileNameWithoutExtension(files[i]).ToLower();
                    // A script value of "auto" means the script shares the actor's name: file
                    // "door.txt" with script = auto gives script "door".
                    if (actor.script != null && actor.script.Equals("auto"))
                        actor.script = actor.name;

                    actor.group = group;

                    actors[actor.name] = actor;
                    // Load progress is reported once per actor read.
                    Engine.UpdateLoadProgress(0);
                }
            }
        }

        #region save/load
        public bool Load(string dirname, AssetBank asset_bank)
        {
            string[] dirs;
            int i, count;

            // The scene takes its name from the directory's last path part, lowercased, before the
            // directory is checked to exist.
            name = Path.GetFileName(dirname).ToLower();
            if (FileHelpers.IsDir(dirname) == false) return false;

            // Top-level actors load first, so a same-named actor in a group folder replaces them.
            LoadActors(dirname + "/actors");
            dirname += "/actors";
            try
            {
                // Only one level of subfolders is read, and any exception while listing or loading
                // them is swallowed, leaving the actors loaded so far in place.
                dirs = Directory.GetDirectories(dirname);
                count = dirs.GetLength(0);
                for (i = 0; i < count; i++)
                {
                    if (FileHelpers.IsDir(dirs[i]) == false) continue;

                    LoadActors(dirs[i]);
                    Engine.UpdateLoadProgress(0);
                }
            }
            catch
            {
            }

            // dirname ends in "/actors" here, so stripping that word swaps in the sibling folder:
            // "levels/town/actors" becomes "levels/town/scripts".
            dirname = dirname.Remove(dirname.Length - "actors".Length) + "scripts";
            asset_bank.LoadScriptAssets(dirname);

            try
            {
                // Script subfolders are loaded like actor groups, one level deep and with errors
                // swallowed.
                dirs = Directory.GetDirectories(dirname);
                count = dirs.GetLength(0);
                for (i = 0; i < count; i++)
                {
                    if (FileHelpers.IsDir(dirs[i]) == false) continue;

                    asset_bank.LoadScriptAssets(dirs[i]);
                    Engine.UpdateLoadProgress(0);
                }
            }
            catch
            {
            }

            // Returns false only when the scene directory is missing.
            return true;
        }
        public bool Save(string dirname, string name)
        {
            string path;
            ObjFieldSummary ofs;
            SceneActor actor;

            // A null name saves under the scene's own name, so output goes to dirname/name.
            if(name == null)
                name = this.name;

            path = dirname + "/" + name;

            Directory.CreateDirectory(path);

            Directory.CreateDirectory(path + "/actors");
            Directory.CreateDirectory(path + "/scripts");

            FieldInfo[] fis = typeof(SceneActor).GetFields();
            ofs = new ObjFieldSummary();

            SceneAsset scene = null;
            // The scene asset is looked up by this scene's own name, not the target name, and
            // supplies the script assets written below; without it no scripts are saved.
            Engine.assets.Find<SceneAsset>(this.name, ref scene);

            foreach (KeyValuePair<string, SceneActor> kv in actors)
            {
                path = dirname + "/" + name + "/actors";
                // Each actor file is built in memory and written in one call, replacing any
                // existing file of that name.
                string s = "";
                string val = "";

                actor = kv.Value;

                if (!String.IsNullOrEmpty(actor.group))
                {
                    path += "/" + actor.group;
                    Directory.CreateDirectory(path);
                }

                path += "/" + actor.name + ".txt";


                s += "# SceneActor Fields\n";
                foreach (FieldInfo fi in fis)
                {
                    // name is left out because Load takes it from the file name, and object_fields
                    // goes in its own section; fields that ObjFieldSummary cannot set or read back
                    // as a string are omitted too.
                    if (fi.Name.Equals("object_fields") || fi.Name.Equals("name") || !ofs.SetField(actor, fi.Name))
                    {
                        continue;
                    }
                    val = "";
                    if (ofs.GetValue<string>(ref val))
                        s += fi.Name + " = " + val + "\n";
                }

                s += "\n\n# Object Fields\n";

                foreach (KeyValuePair<string, string> okv in actor.object_fields)
                {
                    // Object fields are written back as the raw strings Load kept, in the same
                    // "key = value" form Load splits on "=".
                    s += okv.Key + " = " + okv.Value + "\n";
                }

                File.WriteAllText(path, s);

                // save script if one exists
                if (!String.IsNullOrEmpty(actor.script) && scene != null)
                {
                    ScriptAsset asset = null;

                    scene.Find<ScriptAsset>(actor.script, ref asset);

                    if (asset != null && asset.script != null)
                    {
                        // Scripts mirror the actor's group folder under scripts, and the file is
                        // named after the script, not the actor.
                        path = dirname + "/" + name + "/scripts";
                        if (!String.IsNullOrEmpty(actor.group))
                        {
                            path += "/" + actor.group;
                            Directory.CreateDirectory(path);
                        }

                        path += "/" + actor.script + ".txt";

                        asset.script.Save(path);
                    }
                }
            }

            // Every path that reaches here returns true; failures in the directory or file calls
            // surface as exceptions.
            return true;
        }
        #endregion

        /// <summary>
        /// Tries each scene object under the engine's object root in index order and stops at the
        /// first whose scene asset lists the actor; actor is null when none does.
        /// </summary>
        public static bool CreateSceneActor(string actor_name, out GameObject actor)
        {
            int i = 0;
            SceneObject scene = null;

            while (Engine.objects.FindKid<SceneObject>(i, ref scene))
            {
                if (CreateSceneActor(scene.id, actor_name, out actor) == true)
                    return true;

                i++;
            }

            actor = null;
            return false;
        }

        public static bool CreateSceneActor(uint scene_object_id, string actor_name, out GameObject actor)
        {
            actor = null;

            object obj;
            ScriptObject scriptObj = null;
            Type objectType;
            SceneActor actorConfig;
            GameObject parent = null; // where the new object will be created
            GroupObject group;

            SceneObject sceneObj = null;
            // Fails without creating anything when the scene object, its asset or the named actor
            // entry is missing.
            if (GameObject.FindObject<SceneObject>(scene_object_id, ref sceneObj) == false)
                return false;

            SceneAsset scene = sceneObj.scene_asset;
            if (scene == null)
                return false;

            actorConfig = null;
            if (scene.scene.actors.TryGetValue(actor_name, out actorConfig) == false)
                return false;

            // determine the parent object, either the scene object, or a group under the
            // scene object
            if (!actorConfig.group.Equals(""))
            {
                group = null;
                sceneObj.FindKid<GroupObject>(actorConfig.group, ref group);

                // A missing group is created once; later actors of the same group find it by name
                // and share it.
                if (group == null)
                {
                    // create and name group
                    sceneObj.CreateKid<GroupObject>(ref group);
                    group.name = actorConfig.group;
                }

                parent = group;
            }
            else
            {
                parent = sceneObj;
            }

            // switch off the actors concrete objectType member
            objectType = aldeTor.Helpers.ObjHelpers.GetType("aldeTor.GameObjects." + actorConfig.ObjectType + "Object");
            // ObjectType is the type name without its suffix, so "Sprite" resolves to
            // aldeTor.GameObjects.SpriteObject; an unknown name returns false before anything is
            // added to the tree.
            if (objectType == null)
                return false;

            obj = Activator.CreateInstance(objectType);

            // A type that is not a GameObject is rejected before it is added to the parent.
            if (obj == null || !(obj is GameObject))
                return false;

            actor = (GameObject)obj;

            // add actor before we set properties or other values will get overwritten
            parent.AddKid(actor);

            // Only the leftover keys from the actor file are applied here, since the SceneActor's
            // own field names were removed from the dictionary at load.
            ObjHelpers.KeyValuePairsToObjFields(actorConfig.object_fields, actor);

            // set the actors script
            if (actorConfig.ObjectType.Equals("Script"))
                scriptObj = (ScriptObject)actor;

            if (actor == null) return false;

            // An actor of type Script holds its own script; any other type with a script name gets
            // a new ScriptObject kid, and the script is resolved against this scene's asset.
            if (actorConfig.script != null && !actorConfig.script.Equals(""))
            {
                // go ahead and create the script for the actor
                if (scriptObj == null)
                    actor.CreateKid<ScriptObject>(ref scriptObj);

                if (scriptObj != null)
                    scriptObj.SetScript(actorConfig.script, scene);
            }

            // set the actors name
            actor.name = actorConfig.name;

            // add a velocity object
            if (actorConfig.add_vel)
            {
                VelocityObject velObj = null;

                actor.CreateKid<VelocityObject>(ref velObj);
            }

            // add an animation object
            if (actorConfig.add_anim)
            {
                AnimationObject animObj = null;

                actor.CreateKid<AnimationObject>(ref animObj);
            }

            // set the actors collision box
            if (!actorConfig.collision_asset.Equals(""))
            {
                CollisionBoxAsset cbAsset = null;
                // The box is built only when the named asset is found; it is set to use its
                // parent's position, which is the actor's, and takes the actor's collision_group.
                if (Engine.assets.Find<CollisionBoxAsset>(actorConfig.collision_asset, ref cbAsset))
                {
                    if (cbAsset != null)
                    {
                        CollisionBoxObject collision = null;

                        actor.CreateKid<CollisionBoxObject>(ref collision);
                        collision.SetFromAsset(cbAsset);
                        collision.use_parent_pos = true;

                        collision.collision_group = actorConfig.collision_group;
                    }
                }
            }

            // Returns true once the actor is in the tree, even if the script, velocity, animation
            // or collision kids were not added.
            return true;
        }

        /// <summary>
        /// Checks each scene object in index order: first its direct kids by name, then, if the
        /// scene asset lists the actor, the kids of the GroupObject named by that actor's group;
        /// actor is null when no scene has it.
        /// </summary>
        public static bool FindSceneActor<T>(string actor_name, ref T actor) where T : GameObject
        {
            int i = 0;
            SceneObject scene = null;
            GroupObject group = null;
            SceneActor actorConfig = null;
            actor = null;

            while (Engine.objects.FindKid<SceneObject>(i, ref scene))
            {
                // is the object a direct kid of the scene?
                if (scene.FindKid<T>(actor_name, ref actor))
                    return true;

                i++;

                // is the object not a direct kid of the scene?
                if (scene.scene_asset != null && scene.scene_asset.scene.actors.TryGetValue(actor_name, out actorConfig))
                {
                    // look for the group the object should be in...
                    if (scene.FindKid<GroupObject>(actorConfig.group, ref group))
                    {
                        // if we found the group look for the object in it...
                        if (group.FindKid<T>(actor_name, ref actor))
                            return true;
                    }
                }
            }

            actor = null;
            return false;
        }
    }


    /// <summary>
    /// One actor's configuration as read from its file: public fields are filled from keys with
    /// matching names, and object_fields keeps every other key for the created object.
    /// </summary>
    public class SceneActor
    {
        public string name;
        public string group;
        public string create_trigger;
        public string script;
        public string collision_asset;
        public string collision_group;
        public int create_count;
        public bool add_vel;
        public bool add_anim;
        public string ObjectType; // concrete actor object type
        public Dictionary<string, string> object_fields; // the script's object's member field strings

        public SceneActor()
        {
            // Strings default to empty so the Equals("") checks in CreateSceneActor see keys the
            // file leaves out as empty; collision_group and ObjectType get no default here.
            name = "";
            group = "";
            create_trigger = "";
            script = "";
            collision_asset = "";
        }

        public void Copy(SceneActor dst)
        {
            dst.name = name;
            dst.group = group;
            dst.create_trigger = create_trigger;
            dst.script = script;
            dst.collision_asset = collision_asset;
            dst.collision_group = collision_group;
            dst.create_count = create_count;
            dst.add_vel = add_vel;
            dst.add_anim = add_anim;
            dst.ObjectType = ObjectType;
            // object_fields gets a fresh dictionary so adding or removing keys on a clone leaves
            // the source's dictionary unchanged; the string values themselves are shared.
            dst.object_fields = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in object_fields)
            {
                dst.object_fields[kv.Key] = kv.Value;
            }
        }

        public SceneActor Clone()
        {
            SceneActor actor = new SceneActor();

            Copy(actor);

            return actor;
        }
    }
}
