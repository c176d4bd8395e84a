using System;

namespace Common.Communication
{
	/// <summary>
	/// What a user may manage, for one publisher or subscription.
	/// </summary>
	public interface IPermission
	{
		long TableId { get; }

		long UserId { get; set; }

		long? SubscriptionId { get; }

		Guid PublisherRef { get; }

		bool ManageSystem { get; }

		bool ManagePublishers { get; }

		bool ManageProducts { get; }

		bool ManageTitles { get; }

		bool ManageSubscription { get; }

		bool ManageAccounts { get; }

		bool ManageBulletins { get; }

		bool ManageFeedback { get; }

		bool ManageTips { get; }

		bool ManageOfflinePackages { get; }

		bool ManageReporting { get; }

		bool ManageContentReview { get; }
	}
}
