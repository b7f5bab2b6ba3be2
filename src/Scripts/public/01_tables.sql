CREATE TABLE IF NOT EXISTS public.lexicon_map (
    id bigserial,
    old_chars text,
    new_chars text,
    type text,
    description text,
    is_active boolean NOT NULL,
    last_updated timestamp with time zone NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_lexicon_map PRIMARY KEY (id),
    CONSTRAINT uq_lexicon_map_old_chars UNIQUE (old_chars)
);

CREATE TABLE IF NOT EXISTS public.media (
    id bigserial,
    name text,
    type text,
    value text,
    file_size bigint NOT NULL,
    file_type text,
    description text,
    create_date timestamp without time zone NOT NULL DEFAULT now(),
    last_update timestamp without time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_media PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS public.media_property (
    id bigserial,
    category text,
    name text,
    icon_media_id bigint,
    image_media_id bigint,
    latitude double precision,
    longitude double precision,
    description text,
    is_active boolean NOT NULL,
    create_date timestamp without time zone NOT NULL DEFAULT now(),
    last_update timestamp without time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_media_property PRIMARY KEY (id),
    CONSTRAINT fk_media_property_icon_media FOREIGN KEY (icon_media_id) REFERENCES public.media (id),
    CONSTRAINT fk_media_property_image_media FOREIGN KEY (image_media_id) REFERENCES public.media (id)
);

CREATE TABLE IF NOT EXISTS public.media_object_mapping (
    id serial,
    entity_type text,
    entity_id text,
    media_property_id bigint NOT NULL,
    sequence integer NOT NULL,
    is_visible boolean NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_media_object_mapping PRIMARY KEY (id),
    CONSTRAINT fk_media_object_mapping_media_property_id FOREIGN KEY (media_property_id) REFERENCES public.media_property (id) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS ix_media_object_mapping_media_property_id ON public.media_object_mapping (media_property_id);

CREATE INDEX IF NOT EXISTS ix_media_property_icon_media_id ON public.media_property (icon_media_id);

CREATE INDEX IF NOT EXISTS ix_media_property_image_media_id ON public.media_property (image_media_id);
