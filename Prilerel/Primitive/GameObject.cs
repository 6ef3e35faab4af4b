/*
 * A minimal scene-graph node: a public position, a type, an id, an optional parent and a child
 * list that is created on first use. Construct is a GameObject built through the three-argument
 * constructor. None of these constructors sets the id, so it stays 0 unless a subclass assigns it.
 */
using System.Collections.Generic;

namespace Prilerel.Primitive
{
    public class GameObject
    {
        public Microsoft.Xna.Framework.Vector3 Position;

        protected GameObjectType _type;
        protected uint _id;

        protected List<GameObject> _children;
        protected GameObject _parent;

        public GameObjectType Type { get { return _type; } }
        public uint Id { get { return _id; } }
        public List<GameObject> Children { get { return _children; } }
        public GameObject Parent { get { return _parent; } }
        /// <summary>
        /// Leaves every field at its default: no parent, null Children, id 0.
        /// </summary>
        public GameObject() {}
        public GameObject(GameObject parent, Microsoft.Xna.Framework.Vector3 position, GameObjectType type) : this(parent, position, type, null)
        {
            
        }
        /// <summary>
        /// The given list is stored by reference, not copied, so later changes by the caller show
        /// up here; null means no children yet.
        /// </summary>
        public GameObject(GameObject parent, Microsoft.Xna.Framework.Vector3 position, GameObjectType type, List<GameObject> children)
        {
            _parent = parent;
            Position = position;
            _type = type;
            _children = children;
        }


        /// <summary>
        /// Creates the list on first use, so Children stays null until something is added. Adding
        /// the same child twice stores it twice, and the child's Parent is not changed.
        /// </summary>
        public virtual void addChild(Microsoft.Xna.Framework.Vector3 position, GameObject child)
        {
            if (_children == null) _children = new List<GameObject>();
            _children.Add(child);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. It does nothing when the list is null
        /// or lacks the child.
        /// </summary>
        public virtual void removeChild(GameObject child)
        {
            if (_children != null){
                _children.Remove(child);
            }
        }
    }

    public class Construct : GameObject
    {
        public Construct(GameObject parent, Microsoft.Xna.Framework.Vector3 position, GameObjectType type) : base(parent, position, type)
        { }
    }
}
