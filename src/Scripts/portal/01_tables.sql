CREATE TABLE IF NOT EXISTS portal.activity_log (
    id bigserial,
    log_name text,
    roles_id bigint,
    description text,
    subject_type text,
    subject_id bigint,
    causer_type text,
    causer_id bigint,
    properties text,
    created_at timestamp with time zone,
    updated_at timestamp with time zone,
    event text,
    batch_uuid uuid,
    CONSTRAINT pk_activity_log PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS portal.cctv_flipbook_history (
    id bigserial,
    request_id text,
    period_start timestamp with time zone,
    period_end timestamp with time zone,
    vehicle_id text,
    requester_id text,
    reasons text,
    data text,
    cameras text,
    status text,
    message text,
    progress text,
    created_at timestamp with time zone,
    updated_at timestamp with time zone,
    CONSTRAINT pk_cctv_flipbook_history PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS portal.cctv_recording_download (
    id bigserial,
    request_id text,
    period_start timestamp with time zone,
    period_end timestamp with time zone,
    vehicle_id text,
    requester_id text,
    reasons text,
    data text,
    cameras text,
    status text,
    message text,
    progress text,
    created_at timestamp with time zone,
    updated_at timestamp with time zone,
    CONSTRAINT pk_cctv_recording_download PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS portal.nc_campaigns (
    id bigserial,
    campaign_id text,
    campaign_name text,
    campaign_category text,
    date text,
    time text,
    created_at timestamp with time zone NOT NULL DEFAULT now(),
    updated_at timestamp with time zone NOT NULL,
    CONSTRAINT pk_nc_campaigns PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS portal.users (
    id bigserial,
    CONSTRAINT pk_users PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS portal.campaign_by_device_latest (
    vehicle_id bigint NOT NULL,
    vehicle_name text,
    campaign_bus_no text,
    campaign_bus_device text,
    device_name text,
    campaign_id bigint NOT NULL,
    campaign_key text,
    campaign_name text,
    campaign_priority integer NOT NULL DEFAULT 0,
    deployed_at timestamp with time zone
);
