namespace RALROZA.Common
{
	/// <summary>
	/// Result of a server request or of a local job built on one (login, download, update, purchase, sync).
	/// Each response DTO carries one in its Status field. The code spells several results more than one way:
	/// those spellings share one value. 0 is "no status yet" (also the value of a response field the
	/// server left unset); OkOffline is the offline login that LoginHandler accepts beside OK; the HTTP-like
	/// names keep their HTTP numbers. A download stopped because the user paused it returns Paused on every
	/// path, whichever spelling the path uses.
	/// </summary>
	public enum StatusCode
	{
		Unitialized = 0,
		DEFAULT = Unitialized,
		Undefined = Unitialized,
		EmptyCode = Unitialized,
		None = Unitialized,
		Unknown = Unitialized,
		STATUS_UNKNOWN = Unitialized,

		OK = 200,
		Ok = OK,
		Success = OK,
		SUCCESS = OK,
		STATUS_OK = OK,
		NoError = OK,

		ClientError = 400,
		ServerError = 500,
		ServiceUnavailable = 503,
		GatewayTimeout = 504,
		HttpVersionNotSupported = 505,

		Error = 3000,
		FAILED = 3001,
		UnexpectedError = 3002,
		REQUEST_FAILURE = 3003,
		FAILTOGET = 3004,
		TIMEOUT = 3005,
		NetworkError = 3006,
		STATUS_CONNECTIONERROR = 3007,
		CommunicationsFailure = 3008,
		CommunicationChannelError = 3009,
		RemoteComputerError = 3010,
		ReceivedNothing = 3011,
		STATUS_NOTCHANGED = 3012,

		LoginFailed = 3013,
		InvalidCredentials = 3014,
		UnknownUser = 3015,
		NoUserName = 3016,
		RememberedNoEmail = 3017,
		CredentialsValid = 3018,
		OkOffline = 3019,
		Offline = 3020,
		OkServerUnreachableNoDevice = 3021,
		LibCheckFailedOption = 3022,
		TooManySessions = 3023,
		IPRestriction = 3024,

		InvalidAccess = 3025,
		NoAccess = 3026,
		ACCESS_REJECTED = 3027,
		AccessRenewed = 3028,
		InsufficientAccount = 3029,
		NoSubscription = 3030,
		SubscriptionExpired = 3031,
		SubscriptionWarning = 3032,
		SubscriptionActionNeeded = 3033,
		LicenseRestrictionReached = 3034,
		ContentLockTooSoon = 3035,

		Paused = 3036,
		UserOk = Paused,
		CANCELLED = Paused,
		PARTIAL_DOWNLOAD_COMPLETE_STAT_CODE = Paused,
		UserCanceled = 3037,
		NO_ATTEMPT = 3038,
		DownloadFailed = 3039,
		DownloadFailedMissingRecord = 3040,
		DownloadFailedNoConnectivity = 3041,
		FailedToGetFilesToUpdate = 3042,
		FailedToGetPublisherInformation = 3043,
		FailedToRemoveVersion = 3044,
		InvalidVersionRefDetected = 3045,
		UPDATE_DATA_FETCH_FAILED = 3046,
		Update_Checksum_Threshold_Exceeded = 3047,
		TOO_MANY_INSTRUCTIONS = 3048,
		UploadFailed = 3049,
		UCUploadServiceStatusCodeInvalid = 3050,
		Title_Upload_Failed__Duplicated_Title = 3051,

		InvalidInputParameter = 3052,
		InvalidModelObject = 3053,
		MetaActionNotFound = 3054,
		NoMetaActionsFound = 3055,

		PURCHASE_INTENT_PENDING_ON_DEVICE = 3056,
		PURCHASE_INTENT_SUBSCRIBED_ON_DEVICE = 3057
	}
}
