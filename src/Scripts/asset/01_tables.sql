CREATE TABLE IF NOT EXISTS asset.enum (
    id serial,
    category text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_enum PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS asset.product_category (
    id serial,
    name text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_product_category PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS asset.uicc_property (
    vehicle_id text NOT NULL,
    device_type text NOT NULL,
    name text NOT NULL,
    id serial,
    label text,
    value text,
    create_date timestamp without time zone NOT NULL DEFAULT now(),
    last_update timestamp without time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_uicc_property PRIMARY KEY (vehicle_id, device_type, name)
);

CREATE TABLE IF NOT EXISTS asset.product_type (
    id serial,
    product_no text,
    alias text,
    code text,
    description text,
    category_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_product_type PRIMARY KEY (id),
    CONSTRAINT fk_product_type_product_categories_category_id FOREIGN KEY (category_id) REFERENCES asset.product_category (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.product_type_property (
    id serial,
    product_type_id integer NOT NULL,
    group_name text,
    label text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_product_type_property PRIMARY KEY (id),
    CONSTRAINT fk_product_type_property_product_type_product_type_id FOREIGN KEY (product_type_id) REFERENCES asset.product_type (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.system_configuration (
    id serial,
    config_id integer NOT NULL,
    product_type_id integer NOT NULL,
    quantity integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_system_configuration PRIMARY KEY (id),
    CONSTRAINT fk_system_configuration_product_types_product_type_id FOREIGN KEY (product_type_id) REFERENCES asset.product_type (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.asset_type (
    id serial,
    class text,
    type text,
    config_id integer NOT NULL,
    service_type1 text,
    service_type2 text,
    built_year integer NOT NULL,
    concession text,
    brand text,
    brand_type text,
    fleet_ids text,
    overall_quantity integer NOT NULL,
    min_vehicle_no integer,
    max_vehicle_no integer,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_asset_type PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS asset.vehicle (
    id text NOT NULL,
    asset_type_id integer NOT NULL,
    depo text,
    commission_date timestamp with time zone,
    status text,
    validator_ok text,
    validator_nok text,
    r5package_version text,
    r5ip_address text,
    r1package_version text,
    r1ip_address text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_vehicle PRIMARY KEY (id),
    CONSTRAINT fk_vehicle_asset_types_asset_type_id FOREIGN KEY (asset_type_id) REFERENCES asset.asset_type (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.display (
    id serial,
    display_name text,
    vehicle_id text,
    source_vehicle_id text,
    online_check_mechanisms text,
    online_check_match text,
    last_online timestamp without time zone,
    is_online boolean NOT NULL DEFAULT false,
    last_checked timestamp without time zone,
    avms_hash_payload text,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp without time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_display PRIMARY KEY (id),
    CONSTRAINT fk_display_vehicle_vehicle_id FOREIGN KEY (vehicle_id) REFERENCES asset.vehicle (id)
);

CREATE TABLE IF NOT EXISTS asset.product (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    id serial,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    CONSTRAINT pk_product PRIMARY KEY (vehicle_id, product_type_id, module),
    CONSTRAINT fk_product_product_type_product_type_id FOREIGN KEY (product_type_id) REFERENCES asset.product_type (id) ON DELETE CASCADE,
    CONSTRAINT fk_product_vehicle_vehicle_id FOREIGN KEY (vehicle_id) REFERENCES asset.vehicle (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.cam_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_cam_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_cam_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_cam_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.cpu_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_cpu_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_cpu_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_cpu_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.dem_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_dem_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_dem_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_dem_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.dpm_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_dpm_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_dpm_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_dpm_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.poe_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_poe_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_poe_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_poe_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.sys_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_sys_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_sys_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_sys_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS asset.vcg_property (
    vehicle_id text NOT NULL,
    product_type_id integer NOT NULL,
    module text NOT NULL,
    product_type_property_id integer NOT NULL,
    create_date timestamp with time zone NOT NULL DEFAULT now(),
    last_update timestamp with time zone NOT NULL DEFAULT now(),
    id serial,
    value text,
    CONSTRAINT pk_vcg_property PRIMARY KEY (vehicle_id, product_type_id, module, product_type_property_id),
    CONSTRAINT fk_vcg_property_product_type_property_product_type_property_id FOREIGN KEY (product_type_property_id) REFERENCES asset.product_type_property (id) ON DELETE CASCADE,
    CONSTRAINT fk_vcg_property_product_vehicle_id_product_type_id_module FOREIGN KEY (vehicle_id, product_type_id, module) REFERENCES asset.product (vehicle_id, product_type_id, module) ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS ix_asset_type_config_id ON asset.asset_type (config_id);

CREATE INDEX IF NOT EXISTS ix_cam_property_product_type_property_id ON asset.cam_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_cpu_property_product_type_property_id ON asset.cpu_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_dem_property_product_type_property_id ON asset.dem_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_display_vehicle_id ON asset.display (vehicle_id);

CREATE INDEX IF NOT EXISTS ix_dpm_property_product_type_property_id ON asset.dpm_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_poe_property_product_type_property_id ON asset.poe_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_product_product_type_id ON asset.product (product_type_id);

CREATE INDEX IF NOT EXISTS ix_product_type_category_id ON asset.product_type (category_id);

CREATE INDEX IF NOT EXISTS ix_product_type_property_product_type_id ON asset.product_type_property (product_type_id);

CREATE INDEX IF NOT EXISTS ix_sys_property_product_type_property_id ON asset.sys_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_system_configuration_product_type_id ON asset.system_configuration (product_type_id);

CREATE INDEX IF NOT EXISTS ix_vcg_property_product_type_property_id ON asset.vcg_property (product_type_property_id);

CREATE INDEX IF NOT EXISTS ix_vehicle_asset_type_id ON asset.vehicle (asset_type_id);
