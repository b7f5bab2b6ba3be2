CREATE TABLE IF NOT EXISTS cctv.cctv_upload_request (
    id bigserial,
    request_id text,
    requester_id text,
    vehicle_id text,
    camera_ids text,
    period_start timestamp with time zone NOT NULL,
    period_end timestamp with time zone NOT NULL,
    upload_type text,
    primary_vcg text,
    reasons text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_cctv_upload_request PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS cctv.cctv_upload_request_file (
    id bigserial,
    request_id text,
    upload_request_id bigint NOT NULL,
    file_name text,
    file_size bigint NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_cctv_upload_request_file PRIMARY KEY (id),
    CONSTRAINT fk_cctv_upload_request_file_cctv_upload_request_upload_request FOREIGN KEY (upload_request_id) REFERENCES cctv.cctv_upload_request (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS cctv.cctv_upload_request_update (
    id bigserial,
    request_id text,
    upload_request_id bigint NOT NULL,
    status text,
    progress integer NOT NULL,
    message text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_cctv_upload_request_update PRIMARY KEY (id),
    CONSTRAINT fk_cctv_upload_request_update_cctv_upload_request_upload_reque FOREIGN KEY (upload_request_id) REFERENCES cctv.cctv_upload_request (id) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS ix_cctv_upload_request_file_upload_request_id ON cctv.cctv_upload_request_file (upload_request_id);

CREATE INDEX IF NOT EXISTS ix_cctv_upload_request_update_upload_request_id ON cctv.cctv_upload_request_update (upload_request_id);
