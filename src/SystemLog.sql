create table if not exists SystemLog
(
	SystemLogId integer primary key autoincrement,
	SystemLogContextId integer not null,
	EventTypeId integer not null,
	MetadataId integer not null,
	SubstitutionValues text not null
);
