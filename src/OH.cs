using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SoftMotion
{
    /// <summary>
    /// Helpers over object-manager stubs. A stub gives the type, parent and children without
    /// reading the object itself.
    /// </summary>
    internal static class OH
    {
        /// <summary>
        /// Enumerates all object stubs in TMC.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> AllObjectStubs(int nProj)
        {
            return EnumFromGuids(nProj, APEnvironment.ObjectMgr.GetAllObjects(nProj));
        }

        /// <summary>
        /// Determinies from stub to object type, without reading a UGB (see <see cref="Resolve"/>).
        /// </summary>
        public static bool HasType<T>(IMetaObjectStub mos)
        {
            // The check uses assignability, so derived types and implementing classes match as
            // well.
            return typeof(T).IsAssignableFrom(mos.ObjectType);
        }

        /// <summary>
        /// Enumerates all transitive children of an IObject.
        /// The IObject itself is also included first in the sequence. 
        /// </summary>
        public static IEnumerable<IMetaObjectStub> SubObjectStubs(IMetaObjectStub mos)
        {
            int nProj = mos.ProjectHandle;
            // The order is pre-order: the stub first, then the whole subtree of each child in
            // SubObjectGuids order. Recursion depth equals the depth of the object tree.
            return Fun.Join(
                Fun.Tuple(mos)
                , Fun.Join(Fun.Map(gd => SubObjectStubs(GetStub(nProj, gd)), mos.SubObjectGuids)));
        }

        /// <summary>
        /// Enumerates all transitive children of an object stub.
        /// The object stub itself is also included first in the sequence. 
        /// </summary>
        public static IEnumerable<IMetaObjectStub> SubObjectStubs(int nProj, Guid gdObj)
        {
            // An empty GUID yields an empty sequence and no lookup.
            if (gdObj == Guid.Empty)
                return new IMetaObjectStub[] { };
            else
                return SubObjectStubs(GetStub(nProj, gdObj));
        }

        /// <summary>
        /// Enumerates all immediate children of an IMetaObjectStub.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> EnumChildren(IMetaObjectStub mos)
        {
            return EnumFromGuids(mos.ProjectHandle, mos.SubObjectGuids);
        }

        /// <summary>
        /// Converts a sequence of GUIDs to resolved object stubs.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> EnumFromGuids(int nProj, IEnumerable<Guid> gds)
        {
            return Fun.Map(gd => GetStub(nProj, gd), gds);
        }

        /// <summary>
        /// Enumerates the stubs of all root objects of type <typeparamref name="T"/>.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> EnumRoots<T>(int nProj)
        {
            // Roots are filtered from all objects of the project, so the cost grows with project
            // size.
            return Fun.Filter(
                Fun.And<IMetaObjectStub>(IsRoot, HasType<T>)
                , AllObjectStubs(nProj));
        }

        /// <summary>
        /// Determinies whether a IMetaObjectStub has no parent in the object graph.
        /// This can mean that the object itself or the parent object is dangling (not contained in TMC).
        /// </summary>
        public static bool IsRoot(IMetaObjectStub mos)
        {
            return !HasParent(mos);
        }

        /// <summary>
        /// Determinies whether a IMetaObjectStub has a parent in the object graph.
        /// This can mean that the object itself or the parent object is dangling (not contained in TMC).
        /// </summary>
        public static bool HasParent(IMetaObjectStub mos)
        {
            // Only the parent GUID is compared with Guid.Empty. Whether that parent exists is not
            // checked.
            return mos.ParentObjectGuid != Guid.Empty;
        }

        /// <summary>
        /// Resolves a stub to the unique object stub in the project and library manager. 
        /// </summary>
        public static IMetaObjectStub GetStub(int nProj, Guid gd)
        {
            return APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, gd);
        }

        /// <summary>
        /// Looks the stub up by the object's project handle and GUID.
        /// </summary>
        internal static IMetaObjectStub StubFromObject(IObject o)
        {
            return GetStub(o.MetaObject.ProjectHandle, o.MetaObject.ObjectGuid);
        }

        /// <summary>
        /// Resolves an object (read-only) identified by it's stub.
        /// Use duck typing to determine the supported interface instead of the type checks.
        /// </summary>
        public static T Resolve<T>(IMetaObjectStub mos)
        {
            return Resolve<T>(mos.ProjectHandle, mos.ObjectGuid);
        }

        /// <summary>
        /// Resolves an object (read-only) identified by it's stub.
        /// Use duck typing to determine the supported interface instead of the type checks.
        /// </summary>
        public static T Resolve<T>(int nProj, Guid gdObj)
        {
            // Returns default(T), which is null for reference types, when the object cannot be
            // read. The cast throws if the object is not a T.
            IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(nProj, gdObj);
            if (mo == null)
                return default(T);
            else
                return (T)mo.Object;
        }

        /// <summary>
        /// Resolves an object (writable) identified by it's stub.
        /// Use duck typing to determine the supported interface instead of the type checks.
        /// </summary>
        public static T ResolveW<T>(int nProj, Guid gdObj)
        {
            // Same contract as Resolve, but the returned object is writable. Changes only take
            // effect after Commit.
            IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToModify(nProj, gdObj);
            if (mo == null)
                return default(T);
            else
                return (T)mo.Object;
        }

        /// <summary>
        /// Commits a modified object.
        /// </summary>
        public static void Commit(IObject o)
        {
            APEnvironment.ObjectMgr.SetObject(o.MetaObject, true, null);
        }

        /// <summary>
        /// Be carefull with this function, because it will not check whether the parent change is allowed. 
        /// </summary>
        public static void RemoveWithoutParentChecks(IObject o)
        {
            RemoveWithoutParentChecks(o.MetaObject);
        }

        /// <summary>
        /// Be carefull with this function, because it will not check whether the parent change is allowed. 
        /// </summary>
        public static void RemoveWithoutParentChecks(IMetaObject mo)
        {
            // Removal goes by the project handle and GUID of the meta object.
            APEnvironment.ObjectMgr.RemoveObjectWithoutParentCheck(mo.ProjectHandle, mo.ObjectGuid);
        }

        /// <summary>
        /// Determines whether the object referred by gdObj still exists.
        /// </summary>
        public static bool Exists(int nProj, Guid gdObj)
        {
            return APEnvironment.ObjectMgr.ExistsObject(nProj, gdObj);
        }
    }
}
