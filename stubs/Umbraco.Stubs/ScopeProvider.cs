// Stand-in for Umbraco's scope provider, which needs the site's database:
// its scopes open no database and have nothing to commit.
using System.Data;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Infrastructure.Persistence;
using IScope = Umbraco.Cms.Infrastructure.Scoping.IScope;
using IScopeProvider = Umbraco.Cms.Infrastructure.Scoping.IScopeProvider;

namespace Umbraco.Stubs;

public class ScopeProvider : IScopeProvider
{
    public IScope CreateScope(IsolationLevel isolationLevel = IsolationLevel.Unspecified, RepositoryCacheMode repositoryCacheMode = RepositoryCacheMode.Unspecified, IEventDispatcher? eventDispatcher = null, IScopedNotificationPublisher? scopedNotificationPublisher = null, bool? scopeFileSystems = null, bool callContext = false, bool autoComplete = false)
        => new Scope();

    public IScope CreateDetachedScope(IsolationLevel isolationLevel = IsolationLevel.Unspecified, RepositoryCacheMode repositoryCacheMode = RepositoryCacheMode.Unspecified, IEventDispatcher? eventDispatcher = null, IScopedNotificationPublisher? scopedNotificationPublisher = null, bool? scopeFileSystems = null) => throw new NotSupportedException();

    public ICoreScope CreateCoreScope(IsolationLevel isolationLevel = IsolationLevel.Unspecified, RepositoryCacheMode repositoryCacheMode = RepositoryCacheMode.Unspecified, IEventDispatcher? eventDispatcher = null, IScopedNotificationPublisher? scopedNotificationPublisher = null, bool? scopeFileSystems = null, bool callContext = false, bool autoComplete = false) => throw new NotSupportedException();

    public void AttachScope(IScope scope, bool callContext = false) => throw new NotSupportedException();

    public IScope DetachScope() => throw new NotSupportedException();

    public IQuery<T> CreateQuery<T>() => throw new NotSupportedException();

    public IScopeContext? Context => throw new NotSupportedException();

    public ISqlContext SqlContext => throw new NotSupportedException();
}

public class Scope : IScope
{
    public bool Complete() => true;

    public void Dispose()
    {
    }

    public IUmbracoDatabase Database => throw new NotSupportedException();

    public ISqlContext SqlContext => throw new NotSupportedException();

    public Guid InstanceId => throw new NotSupportedException();

    public int CreatedThreadId => throw new NotSupportedException();

    public ILockingMechanism Locks => throw new NotSupportedException();

    public IScopedNotificationPublisher Notifications => throw new NotSupportedException();

    public RepositoryCacheMode RepositoryCacheMode => throw new NotSupportedException();

    public IsolatedCaches IsolatedCaches => throw new NotSupportedException();

    public void ReadLock(params int[] lockIds) => throw new NotSupportedException();

    public void WriteLock(params int[] lockIds) => throw new NotSupportedException();

    public void WriteLock(TimeSpan timeout, int lockId) => throw new NotSupportedException();

    public void ReadLock(TimeSpan timeout, int lockId) => throw new NotSupportedException();

    public void EagerWriteLock(params int[] lockIds) => throw new NotSupportedException();

    public void EagerWriteLock(TimeSpan timeout, int lockId) => throw new NotSupportedException();

    public void EagerReadLock(TimeSpan timeout, int lockId) => throw new NotSupportedException();

    public void EagerReadLock(params int[] lockIds) => throw new NotSupportedException();
}
